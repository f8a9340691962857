/*
 * Looks up packages installed for the current user through the Windows PackageManager. Main
 * returns 0 when a package's display name equals the first argument, -1 when none does, and -2
 * when no argument is given. A separate helper checks whether a package family is registered with
 * a given architecture, package type and minimum version.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Windows.ApplicationModel;
using Windows.Management.Deployment;
using Windows.System;

namespace WinSDKCheck
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
                return -2;
            var displayNameToCheck = args[0];
            var pm = new PackageManager();
            var packages = pm.FindPackagesForUser("");
            foreach (var p in packages)
            {
                var name = p.DisplayName;
                Debug.WriteLine(name);
                // Equals here is ordinal and case-sensitive, and the first match ends the search.
                if (name.Equals(displayNameToCheck))
                    return 0;
            }
            return -1;
        }
    }

    public class WindowsAppSDKRuntime
    {
        // This function checks if a Windows App SDK package family name is registered for the current user.
        public static bool IsPackageRegisteredForCurrentUser(
          string packageFamilyName,
          PackageVersion minVersion,
          Windows.System.ProcessorArchitecture architecture,
          PackageTypes packageType)
        {
            ulong minVersionAsLong = ToVersion(minVersion);
            PackageManager pm = new PackageManager();

            // Get packages matching the PackageFamilyName regardless of package identity/full name
            IEnumerable<Package> packages = pm.FindPackagesForUserWithPackageTypes(
                string.Empty, // current user
                packageFamilyName,
                packageType);

            foreach (var p in packages)
            {
                // Architecture must match exactly, so an x86 package does not satisfy an x64
                // request.
                if (p.Id.Architecture != architecture)
                {
                    continue;
                }

                ulong processedPackageVersion = ToVersion(p.Id.Version);
                // Only strictly lower versions are skipped, so a version equal to the minimum
                // counts.
                if (processedPackageVersion < minVersionAsLong)
                {
                    continue;
                }

                return true;
            }

            return false;
        }

        // Encode version into an ulong 16 bits at a time.
        private static ulong ToVersion(PackageVersion packageVersion)
        {
            return ((ulong)packageVersion.Major) << 48 |
                   ((ulong)packageVersion.Minor) << 32 |
                   ((ulong)packageVersion.Build) << 16 |
                   (ulong)packageVersion.Revision;
        }
    }
}

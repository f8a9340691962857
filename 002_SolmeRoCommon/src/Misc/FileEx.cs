/*
 * Wraps common file and directory operations so that each runs through Execute, a retry loop that
 * repeats the operation until it neither throws nor fails its check. Copy, Move and WriteAllLines
 * first create the destination's parent directory. Copy and Move then try to grant authenticated
 * users modify rights on the result. After the attempts run out, the last exception is rethrown to
 * the caller.
 */
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
namespace SolmeRo.Common.Misc;

public static class FileEx
{
    /// <summary>
    /// Splits on every invalid character and rejoins, so each such character becomes one
    /// replacement, e.g. "a/b" gives "a_b" and two adjacent invalid characters give two
    /// replacements.
    /// </summary>
    public static string RemoveInvalidCharsFromFileName(string fileName, char replacement = '_')
    {
        return string.Join(replacement, fileName.Split(Path.GetInvalidFileNameChars()));
    }

    public static void Copy(string sourcePath, string destinationPath, Boolean allowOverride)
    {
        Execute<object>(
            () =>
            {
                // Creating the parent here runs its own retry loop inside this one, so a failing
                // directory can be retried many times over.
                EnsureDirectoryFromPath(destinationPath);
                File.Copy(sourcePath, destinationPath, allowOverride);
                SetFilePermissions(destinationPath);
                return null; 
            },
            () => File.Exists(destinationPath),
            out _);
    }
    public static void Delete(string path)
    {
        Execute<object>(
            () =>
            {
                File.Delete(path); 
                return null; 
            }, 
            Check,
            out _);

        return;
        bool Check() => true;
    }

    public static void EnsureDirectoryExists(string directory)
    {
        Execute<object>(
            () =>
            { 
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);
                return null;
            },
            () => Directory.Exists(directory), out _);
    }

    public static bool Exists(string path)
    {
        // Retries happen only if File.Exists throws, so the result is normally returned after one
        // attempt.
        Execute(() => File.Exists(path), Check, out var result);
        return result;

        bool Check() => true;
    }
    public static void Move(string sourcePath, string destinationPath, bool allowOverwrite)
    {
        Execute<object>(
            () =>
            {
                EnsureDirectoryFromPath(destinationPath);
                File.Move(sourcePath, destinationPath, allowOverwrite);
                SetFilePermissions(destinationPath);
                return null;
            },
            () => File.Exists(destinationPath) && !File.Exists(sourcePath),
            out _);
    }

    public static String[] ReadAllLines(String path, Encoding encoding)
    {
        Execute(() => File.ReadAllLines(path, encoding),
                Check,
                out var result);
        return result;

        bool Check() => true;
    }

    public static void WriteAllLines(String path, String[] lines, Encoding encoding)
    {
        Execute<object>(
            () =>
            {
                EnsureDirectoryFromPath(path);
                File.WriteAllLines(path, lines, encoding);
                return null;
            },
            () => File.Exists(path),
            out _);
    }

    /// <summary>
    /// Null, empty or root paths with no directory part leave the file system untouched.
    /// </summary>
    private static void EnsureDirectoryFromPath(String destinationPath)
    {
        if (string.IsNullOrEmpty(destinationPath))
            return;
        var destinationDir = Path.GetDirectoryName(destinationPath);
        if (!string.IsNullOrEmpty(destinationDir))
        {
            EnsureDirectoryExists(destinationDir);
        }
    }

    /// <summary>
    /// Adds a non-inherited Modify rule for authenticated users; any exception is swallowed, so a
    /// permission failure never fails the copy or move.
    /// </summary>
    static void SetFilePermissions(string filePath)
    {
        try
        {
            var fileInfo = new FileInfo(filePath);
            var fileSecurity = fileInfo.GetAccessControl();

            var securityIdentifier = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
            var fileSystemAccessRule = new FileSystemAccessRule(
                securityIdentifier,
                FileSystemRights.Modify,
                InheritanceFlags.None,
                PropagationFlags.NoPropagateInherit,
                AccessControlType.Allow);

            fileSecurity.AddAccessRule(fileSystemAccessRule);
            fileInfo.SetAccessControl(fileSecurity);
        }
        catch (Exception ex)
        {

        }
    }

    /// <summary>
    /// Runs action, then check; a false check is turned into an IOException so both kinds of
    /// failure share the retry path.
    /// </summary>
    static void Execute<TResult>(Func<TResult> action, Func<bool> check, out TResult result)
    {
        var success = false;
        var counter = 0;
        Exception ex = null;
        result = default(TResult);
        do
        {
            try
            {
                result = action();
                success = check == null || check();
                if (!success)
                    throw new IOException("The file operation could not be verified.");
            }
            catch (Exception e)
            {
                // With MaxRetryCount 20, the attempt with counter 21 is the first to give up, so
                // up to 22 attempts and 22 sleeps of 50 ms occur.
                if (counter > MaxRetryCount)
                {
                    ex = e;
                    success = true;
                }
                Thread.Sleep(50);
            }
            finally
            {
                counter++;
            }
        } while (!success);

        if (ex != null)
            throw ex;
    }

    /// <summary>
    /// Compared with the counter before it is incremented, so the attempt limit is this value plus
    /// two.
    /// </summary>
    private static readonly int MaxRetryCount = 20;

}

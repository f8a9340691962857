using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace SolmeRo.CommonBL.Helper
{
    public static class FileEx
    {
        private static readonly int MaxRetryCount = 20;
        /// <summary>
        /// Copies a file and checks if the operation was successful. in case of error the copy process is retried a few times and an exception is thrown.
        /// </summary>
        public  static void Copy(string sourcePath, string destinationPath, bool allowOverride)
        {
            Execute<object?>(() =>
            {
                EnsureDirectoryFromPath(destinationPath);
                File.Copy(sourcePath, destinationPath, allowOverride);
                SetFilePermissions(destinationPath);
                return null;
            }, () => File.Exists(destinationPath), out object _);
        }

        /// <summary>
        /// Deletes a file. in case of error the delete process is retried a few times and an exception is thrown.
        /// </summary>
        public static void Delete(string path)
        {
            Execute<object?>(() =>
            {
                File.Delete(path);
                return null;
            }, Check, out object _);

            bool Check()
            {
                return true;
            }
        }

        /// <summary>
        /// Checks if a directory exists and creates it otherwise. Tries a few times in case of Exceptions and then throws the Exception.
        /// </summary>
        public static void EnsureDirectoryExists(string directory)
        {
            Execute<object?>(() =>
            {
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                return null;
            }, () => Directory.Exists(directory), out object _);
        }

        /// <summary>
        /// Checks if a file exists. Tries a few times in case of Exceptions and then throws the Exception.
        /// </summary>
        public static bool Exists(string path)
        {
            Execute(() => File.Exists(path), Check, out bool result);

            return result;

            bool Check()
            {
                return true;
            }
        }

        /// <summary>
        /// Moves a file and checks if the operation was successful. in case of error the move process is retried a few times and an exception is thrown.
        /// </summary>
        public static void Move(string sourcePath, string destinationPath, bool allowOverwrite)
        {
            Execute<object?>(() =>
            {
                EnsureDirectoryFromPath(destinationPath);
                File.Move(sourcePath, destinationPath, allowOverwrite);
                SetFilePermissions(destinationPath);

                return null;
            }, () => File.Exists(destinationPath) && !File.Exists(sourcePath), out _);
        }

        /// <summary>
        /// Synchronized wrapper around File.ReadAllLines. Tries a few times in case of Exceptions and then throws the Exception.
        /// </summary>
        public static string[] ReadAllLines(string path, Encoding encoding)
        {
            Execute(() => File.ReadAllLines(path, encoding), Check, out string[] result);

            return result;

            bool Check()
            {
                return true;
            }
        }

        /// <summary>
        /// Makes a filename char-safe for the Windows File System.
        /// </summary>
        public static string RemoveInvalidCharsFromFileName(string fileName, char replacement = '_')
        {
            return string.Join(replacement, fileName.Split(Path.GetInvalidFileNameChars()));
        }

        /// <summary>
        /// Synchronized wrapper around File.WriteAllLines. Tries a few times in case of Exceptions and then throws the Exception.
        /// </summary>
        public static void WriteAllLines(string path, string[] lines, Encoding encoding)
        {
            Execute<object?>(() =>
            {
                EnsureDirectoryFromPath(path);
                File.WriteAllLines(path, lines, encoding);
                return null;
            }, () => File.Exists(path), out _);
        }

        /// <summary>
        /// Stellt sicher, dass das Verzeichnis des angegebenen Pfads existiert.
        /// </summary>
        /// <param name="destinationPath">Der Pfad, dessen Verzeichnis sichergestellt werden soll.</param>
        private static void EnsureDirectoryFromPath(string destinationPath)
        {
            if (!string.IsNullOrEmpty(destinationPath))
            {
                string? directoryName = Path.GetDirectoryName(destinationPath);
	            if (!string.IsNullOrEmpty(directoryName))
	            {
		            EnsureDirectoryExists(directoryName);
	            }
            }
        }

        /// <summary>
        /// Allow all signed-in users to read, change and delete the file.
        /// </summary>
        private static void SetFilePermissions(string filePath)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(filePath);
                FileSecurity security = fileInfo.GetAccessControl();
                SecurityIdentifier authenticatedUsers = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                security.AddAccessRule(new FileSystemAccessRule(authenticatedUsers, FileSystemRights.Modify, InheritanceFlags.None, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
                fileInfo.SetAccessControl(security);
            }
            catch (Exception)
            {
            }
        }

        private static void Execute<TResult>(Func<TResult> action, Func<bool>? check, out TResult result)
        {
            bool res = false;
            int retryCount = 0;
            Exception? exception = null;
            result = default!;
                
            do
            {
                try
                {
                    result = action();

                    res = check?.Invoke() ?? true;

                    if (!res)
                    {
                        throw new IOException("The file operation could not be verified.");
                    }
                }
                catch (Exception ex)
                {
                    if (retryCount > MaxRetryCount)
                    {
                        exception = ex;
                        res = true;
                    }

                    Thread.Sleep(50);
                }
                finally
                {
                    retryCount++;
                }
            } while (!res);

            if (exception != null)
            {
                throw exception;
            }
        }
    }
}

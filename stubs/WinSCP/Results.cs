// Stand-in for WinSCPnet (WinSCP .NET assembly, not served here): listing and transfer results, exception types.
using System;
using System.Collections.Generic;

namespace WinSCP
{
    /// <summary>One entry of a remote listing.</summary>
    public sealed class RemoteFileInfo
    {
        public string Name { get; internal set; }
        public bool IsDirectory { get; internal set; }

        public override string ToString() => Name;
    }

    /// <summary>Result of Session.ListDirectory: the entries plus a ".." entry below the root.</summary>
    public sealed class RemoteDirectoryInfo
    {
        public IReadOnlyList<RemoteFileInfo> Files { get; internal set; }
    }

    /// <summary>Outcome of GetFiles/PutFiles; Check() throws the first failure.</summary>
    public sealed class TransferOperationResult
    {
        internal readonly List<SessionException> Failures = new List<SessionException>();

        public void Check()
        {
            if (Failures.Count > 0)
            {
                throw Failures[0];
            }
        }
    }

    /// <summary>Base of all errors a session reports.</summary>
    public class SessionException : Exception
    {
        public SessionException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>Error reported by the server or the connection (refused, unreachable, access denied, missing file).</summary>
    public class SessionRemoteException : SessionException
    {
        public SessionRemoteException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>Error on the local side (missing source file, missing target folder).</summary>
    public class SessionLocalException : SessionException
    {
        public SessionLocalException(string message, Exception inner = null) : base(message, inner) { }
    }
}

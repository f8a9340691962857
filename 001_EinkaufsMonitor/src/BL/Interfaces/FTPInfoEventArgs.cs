/*
 * Carries one settable Info text; it does not derive from EventArgs.
 */
using Microsoft.UI.Dispatching;
using WinSCP;
using System.Security.Cryptography;

namespace EinkaufsMonitor.BL.Interfaces;

	public class FTPInfoEventArgs
	{
		public string Info { get; set; }
	}

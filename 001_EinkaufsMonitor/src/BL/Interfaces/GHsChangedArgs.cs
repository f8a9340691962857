/*
 * An EventArgs subclass with no data of its own.
 */
using System;

namespace EinkaufsMonitor.BL.Interfaces;

	public class GHsChangedArgs : EventArgs
	{
	}

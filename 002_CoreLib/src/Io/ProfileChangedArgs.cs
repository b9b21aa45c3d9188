/*
 * Event data for a profile change: the kind of change, section, entry and value, all set once in
 * the constructor. ProfileChangingArgs adds a writable Cancel flag for handlers.
 */
using System;

namespace CoreLib.Io
{
	public class ProfileChangedArgs : EventArgs
	{
		public ProfileChangedArgs(ProfileChangeType changeType, string section, string entry, object value)
		{
			ChangeType = changeType;
			Section = section;
			Entry = entry;
			Value = value;
		}

		public ProfileChangeType ChangeType { get; private set; }

		public string Section { get; private set; }

		public string Entry { get; private set; }

		public object Value { get; private set; }
	}

	public sealed class ProfileChangingArgs : ProfileChangedArgs
	{
		public ProfileChangingArgs(ProfileChangeType changeType, string section, string entry, object value)
			: base(changeType, section, entry, value)
		{ }

		/// <summary>
		/// Handlers set this flag; whether the change is stopped depends on the code that raises
		/// the event.
		/// </summary>
		public bool Cancel { get; set; }
	}
}

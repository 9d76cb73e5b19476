namespace Program
{
	public static class DESoftwareTypeExtensions
	{
		/// <summary>
		/// The filepath a software's window opens under when no file opens it ("soft_" and the software's name).
		/// </summary>
		public static string DefaultFilepath(this DESoftwareType softwareType)
		{
			// The listed types map to names that differ from the enum name. Every other type falls
			// back to "soft_" plus its enum name.
			switch (softwareType)
			{
				case DESoftwareType.Browser:
					return "soft_WebSurfer";
				case DESoftwareType.Mall:
					return "soft_NextRooms";
				case DESoftwareType.Calculator:
					return "soft_NextSum";
				case DESoftwareType.NotePage:
					return "soft_Notepage";
				case DESoftwareType.SlowSpace:
					return "soft_WormHole";
				default:
					return "soft_" + softwareType;
			}
		}
	}
}

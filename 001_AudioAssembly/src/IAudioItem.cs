namespace AudioAssembly
{
	/// <summary>
	/// An ecology item that plays a file: the file can be read and replaced by path.
	/// </summary>
	public interface IAudioItem
	{
		string AudioFile { get; set; }
	}

	/// <summary>
	/// An item the tray's global Mute silences.
	/// </summary>
	public interface IMutableItem
	{
		bool Mute { get; set; }
	}
}

namespace AudioAssembly
{
	/// <summary>
	/// The sockets of an AudioItem, in the order they are added.
	/// </summary>
	public enum EcologyAudioSockets
	{
		PlayPause = 0,
		PlayPosition = 1,
		Volume = 2
	}

	/// <summary>
	/// The hooks of an AudioItem, in the order they are added.
	/// </summary>
	public enum EcologyAudioHooks
	{
		PlayingState = 0,
		PlayPosition = 1
	}
}

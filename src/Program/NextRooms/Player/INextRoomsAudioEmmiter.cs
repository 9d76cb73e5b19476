namespace Program.NextRooms.Player
{
	/// <summary>
	/// Classes that implement this interface must have their audio played by the NextRoomAudioManager as a way of
	/// optimizing the games audio handling
	/// </summary>
	public interface INextRoomsAudioEmmiter
	{
		/// <summary>
		/// Setup and teardown are separate calls, and implementers must support both lifecycle
		/// steps.
		/// </summary>
		public void InitializeEmmiter();
		public void DestroyEmmiter();
	}
}

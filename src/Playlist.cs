/// <summary>
/// Base for playlists whose entries report readiness and a clip of type T. Derived classes call
/// NotifyOfSelectionChange, which passes the playlist to any SelectionChangeHandler subscribers.
/// </summary>
public abstract class Playlist<T> where T : class
{
	public delegate void PlaylistSelectionChangeHandler(Playlist<T> sender);

	public abstract class Entry
	{
		public abstract bool Ready { get; }

		public abstract T Clip { get; }
	}

	private PlaylistSelectionChangeHandler mSelectionChangeHandler;

	public event PlaylistSelectionChangeHandler SelectionChangeHandler
	{
		add
		{
			mSelectionChangeHandler += value;
		}
		remove
		{
			mSelectionChangeHandler -= value;
		}
	}

	public abstract Entry CurrentEntry { get; }

	protected void NotifyOfSelectionChange()
	{
		if (mSelectionChangeHandler != null)
		{
			mSelectionChangeHandler(this);
		}
	}
}

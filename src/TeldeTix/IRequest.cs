/*
 * Typed request exposing a None, Pending or Complete status and a Result.
 */
namespace TeldeTix
{
	public enum RequestStatus
	{
		None,
		Pending,
		Complete
	}

	public interface IRequest<T>
	{
		RequestStatus Status { get; }
		T Result { get; }
	}
}

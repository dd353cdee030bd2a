/*
 * Entities expose an ObjectState; since Unchanged is 0, a default value reads as unchanged.
 */
namespace PelnoVex.Shared.Infrastructure
{
    public interface IObjectState
    {
        ObjectState ObjectState { get; set; }
    }

    public enum ObjectState
    {
        Unchanged = 0,
        Added = 1,
        Modified = 2,
        Deleted = 3
    }
}

using System.ComponentModel.DataAnnotations.Schema;

namespace PelnoVex.Shared.Infrastructure
{
    /// <summary>
    /// Base of every entity. ObjectState is not a column; it tells SaveChanges what to do with
    /// the record. A record marked Deleted counts as deleted before it is saved, so the editors
    /// and the HTML generators skip it.
    /// </summary>
    public abstract class ObjectBase : IObjectState
    {
        [NotMapped]
        public ObjectState ObjectState { get; set; }

        public bool IsDeleted => ObjectState == ObjectState.Deleted;
    }
}

/*
 * Translates between the entities' ObjectState and Entity Framework's EntityState in both
 * directions. Added, Modified and Deleted map one to one, and every other value becomes Unchanged.
 * As a result, Detached converted to ObjectState and back returns as Unchanged, not Detached.
 */
using System.Data.Entity;

namespace PelnoVex.Shared.Infrastructure
{
    public static class StateHelper
    {
        /// <summary>
        /// Gives the EntityState an entry should take for a record's ObjectState, which is what
        /// SaveChanges acts on.
        /// </summary>
        public static EntityState ConvertState(ObjectState state)
        {
            switch (state)
            {
                case ObjectState.Added:
                    return EntityState.Added;
                case ObjectState.Modified:
                    return EntityState.Modified;
                case ObjectState.Deleted:
                    return EntityState.Deleted;
                // Reached for Unchanged and for any ObjectState value not listed above, so such
                // records are left as they are.
                default:
                    return EntityState.Unchanged;
            }
        }

        /// <summary>
        /// A detached entry counts as unchanged.
        /// </summary>
        public static ObjectState ConvertState(EntityState state)
        {
            switch (state)
            {
                case EntityState.Added:
                    return ObjectState.Added;
                case EntityState.Modified:
                    return ObjectState.Modified;
                case EntityState.Deleted:
                    return ObjectState.Deleted;
                default:
                    return ObjectState.Unchanged;
            }
        }
    }
}

using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Melvezo
{
    /// <summary>
    /// Base class for objects held in an entity container. Destroy must only be called while the
    /// entity is registered, because it calls the container's Unregister.
    /// </summary>
    public class Entity : IEntity
    {
        public bool Destroyed {get; protected set;}
        public IEntityContainer Container {get; protected set;}

        public virtual void Update()
        {
        }

        public virtual void Destroy()
        {
            // Makes repeated Destroy calls do nothing.
            if(Destroyed) return;

            OnDestroy();
            // OnDestroy runs while Container is still set. Unregister then clears it through
            // OnUnregistering.
            Container.Unregister(this);
            Destroyed = true;
        }

        public virtual void OnRegistered(IEntityContainer container)
        {
            Container = container;
        }

        public virtual void OnUnregistering()
        {
            Container = null;
        }

        protected virtual void OnDestroy()
        {
        }
    }

    /// <summary>
    /// Removal swaps the last element into the removed slot, so entity order is not preserved.
    /// </summary>
    public class EntityContainer<T> : IEntityContainer where T : class, IEntity
    {
        List<T> entities;

        public EntityContainer()
        {
            entities = new List<T>();
        }

        /// <summary>
        /// Returns a new copied list on every access.
        /// </summary>
        System.Collections.Generic.List<IEntity> IEntityContainer.Entities {get {return entities.Cast<IEntity>().ToList();}}
        public System.Collections.Generic.List<T> Entities { get { return entities; } }
        public int EntityCount { get { return entities.Count; } }

        public void Update()
        {
            // Count is read again on every pass. Entities registered during Update are updated in
            // the same pass. A removal swaps the last entity into the current slot, and that
            // entity is skipped this pass.
            for(int i = 0; i < Entities.Count; ++i)
            {
                Entities[i].Update();
            }
        }

        public event System.Action<T> Registered;
        public void Register(IEntity entity)
        {
            // An entity that is not a T becomes null here, and null is what gets stored and
            // raised.
            var casted = entity as T;

            entities.Add(casted);
            entity.OnRegistered(this);

            if(Registered != null) Registered(casted);
        }

        public event System.Action<T> Unregistering;
        public void Unregister(IEntity entity)
        {
            var casted = entity as T;

            // Listeners run before the entity's Container is cleared and before it leaves the
            // list.
            if(Unregistering != null) Unregistering(casted);

            entity.OnUnregistering();

            entities.SwitchingRemove(casted);
        }
    }
}

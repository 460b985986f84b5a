using System.Collections.Generic;

namespace Melvezo
{
    public interface IEntity
    {
        void Update();
        void OnRegistered(IEntityContainer container);
        void OnUnregistering();
    }

    public interface IEntityContainer
    {
        List<IEntity> Entities { get; }
        void Register(IEntity entity);
        void Unregister(IEntity entity);
    }
}

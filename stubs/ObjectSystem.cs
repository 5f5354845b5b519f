// Stand-in for the game's API (TaleWorlds.ObjectSystem): the base of the game's data objects,
// which carries their string id.
namespace TaleWorlds.ObjectSystem
{
    public abstract class MBObjectBase
    {
        public string StringId { get; }

        protected MBObjectBase(string stringId)
        {
            StringId = stringId;
        }
    }
}

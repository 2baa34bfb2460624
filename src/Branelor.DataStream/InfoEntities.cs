using System.Collections.Generic;

namespace Branelor.DataStream
{
    // the entities of a stream, keyed by their ID
    public class InfoEntities<T> where T : InfoBase
    {
        #region private fields
        private readonly Dictionary<int, T> items = new Dictionary<int, T>();
        #endregion

        #region public methods
        public void Add(T info)
        {
            this.items[info.ID] = info;
        }

        // null if there is no entity with the given ID
        public T GetItem(int id)
        {
            T info;
            this.items.TryGetValue(id, out info);
            return info;
        }

        public Dictionary<int, T> GetItems()
        {
            return new Dictionary<int, T>(this.items);
        }

        public List<int> GetIDs()
        {
            return new List<int>(this.items.Keys);
        }

        public bool Contains(int id)
        {
            return this.items.ContainsKey(id);
        }
        #endregion
    }
}

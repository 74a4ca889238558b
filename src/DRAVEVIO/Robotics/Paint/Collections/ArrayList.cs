/*
 * Wraps an untyped System.Collections.ArrayList behind a typed indexer and calls subscribers back
 * after each add, clear or indexed overwrite. Subscribers attach through the three public events,
 * whose add and remove accessors run synchronized. Add, Clear and the indexer setter read the
 * private delegate fields and invoke them only after the underlying list has already changed, so
 * handlers see the new state.
 */
using System.Collections;
using System.Runtime.CompilerServices;

namespace DRAVEVIO.Robotics.Paint.Collections
{
    public class ArrayList<T>
    {
        #region New Delegates

        public delegate void ArrayList_Added (T value);
        public delegate void ArrayList_Cleared ();
        public delegate void ArrayList_Mofified(int index, T valueNew, T valueOld);

        #endregion

        #region Events
        private event ArrayList_Added m_Added;
        private event ArrayList_Cleared   m_Cleared;
        private event ArrayList_Mofified  m_Modified;
        public event ArrayList_Added OnAdded
        {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add { m_Added += value; }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove { m_Added -= value; }
        }
        public event ArrayList_Cleared OnCleared
        {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add { m_Cleared += value; }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove { m_Cleared -= value; }
        }
        public event ArrayList_Mofified OnModified
        {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add { m_Modified += value; }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove { m_Modified -= value; }
        }

        #endregion

        #region Memebers
        protected System.Collections.ArrayList m_lstItems;
        #endregion


        public ArrayList()
        {
            m_lstItems = new System.Collections.ArrayList();
        }

        #region Properties
        /// <summary>
        /// Reads cast the stored object back to T, and an index outside 0..Count-1 throws from the
        /// underlying list. Writes fetch the old value first so handlers get both values, and they
        /// fire OnModified even when the new value equals the old one.
        /// </summary>
        public T this[int index]
        {
            get
            {
                return (T) m_lstItems[index];
            }
            set
            {
                T valueOld = (T) m_lstItems[index];
                m_lstItems[index] = value;

                if(m_Modified != null) m_Modified(index, value, valueOld);
            }
        }
        public int Count { get { return m_lstItems.Count; } }
        #endregion

        #region Methods
        public void Add(T value)
        { 
            m_lstItems.Add(value);

            if(m_Added != null) m_Added(value);
        }

        /// <summary>
        /// OnCleared is raised even when the list was already empty.
        /// </summary>
        public void Clear()
        { 
            m_lstItems.Clear(); 

            if(m_Cleared != null) m_Cleared();
        }
        #endregion
    }
}

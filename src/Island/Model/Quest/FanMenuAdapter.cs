/*
 * Builds one level of a fan-shaped menu by wrapping one source list (child adapters, emotions,
 * recipes or a read-only inventory) into FanMenuEntity entries. Each public constructor forwards
 * to a private full constructor, which fills the entry list from whichever source is non-null.
 * After construction the list is exposed only as a fixed, indexable and enumerable collection, so
 * its contents never change. An adapter made with the single-content constructor holds no entries
 * of its own; a parent that lists it turns it into a leaf entry instead of a submenu. Disposing
 * releases the event subjects and any wrapped inventory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;

namespace Island.Model.Quest
{
    public class FanMenuAdapter : IDisposable, IEnumerable<FanMenuEntity>
    {
        public readonly string AdapterName;

        private readonly Subject<FanMenuEntity> onAdd = new Subject<FanMenuEntity>();
        public IObservable<FanMenuEntity> OnAdd
        {
            get { return onAdd.AsObservable(); }
        }

        private readonly Subject<FanMenuEntity> onRemove = new Subject<FanMenuEntity>();
        public IObservable<FanMenuEntity> OnRemove
        {
            get { return onRemove.AsObservable(); }
        }

        /// <summary>
        /// Null for adapters built only from child adapters, since those constructors pass no
        /// getter.
        /// </summary>
        public readonly Func<FanMenuEntity, IObservable<float>> CoolTimeGetter;

        /// <summary>
        /// Set only by the single-content constructor. FanMenuEntity checks it for null to decide
        /// whether this adapter becomes a leaf or a submenu in its parent.
        /// </summary>
        private readonly FanMenuEntity.SingleContent single;
        public FanMenuEntity.SingleContent Single
        {
            get { return single; }
        }

        private readonly List<FanMenuAdapter> adapters;
        private readonly List<Emotion> emotions;
        private readonly List<Island.Master.Recipe> recipes;
        private readonly IInventory items;

        /// <summary>
        /// Entries are kept in the order their sources are added: child adapters, emotions,
        /// recipes, then inventory items. The list is filled once, in the private constructor.
        /// </summary>
        private readonly List<FanMenuEntity> models = new List<FanMenuEntity>();

        public int Count
        {
            get { return models.Count; }
        }

        public FanMenuEntity this[int i]
        {
            get { return models[i]; }
        }

        private readonly CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Registers both subjects so that Dispose releases them. Every other constructor reaches
        /// this one through the private full constructor.
        /// </summary>
        private FanMenuAdapter()
        {
            onAdd.AddTo(disposables);
            onRemove.AddTo(disposables);
        }


        public FanMenuAdapter(params FanMenuAdapter[] adapters) : this(null, adapters.ToList(), null, null, null, null)
        {
        }

        public FanMenuAdapter(string adapterName, params FanMenuAdapter[] adapters) : this(adapterName, adapters.ToList(), null, null, null, null)
        {
        }

        /// <summary>
        /// Leaves the entry list empty, so Count is 0 and the content is reachable only through
        /// Single.
        /// </summary>
        public FanMenuAdapter(FanMenuEntity.SingleContent single, Func<FanMenuEntity, IObservable<float>> coolTimeGetter) : this(null, null, null, null, null, coolTimeGetter)
        {
            this.single = single;
        }

        public FanMenuAdapter(string adapterName, List<Emotion> emotions, Func<FanMenuEntity, IObservable<float>> coolTimeGetter) : this(adapterName, null, emotions, null, null, coolTimeGetter)
        {
        }

        /// <summary>
        /// The chained constructor runs first. So the entries are already built, and the inventory
        /// is already registered for disposal, before a writable inventory makes this throw.
        /// </summary>
        public FanMenuAdapter(string adapterName, IInventory items, Func<FanMenuEntity, IObservable<float>> coolTimeGetter) : this(adapterName, null, null, null, items, coolTimeGetter)
        {
            if (!items.IsReadOnly)
            {
                throw new Exception("読み取り専用ではないInventoryは使用できません");
            }
        }

        public FanMenuAdapter(string adapterName, List<Island.Master.Recipe> recipes, Func<FanMenuEntity, IObservable<float>> coolTimeGetter) : this(adapterName, null, null, recipes, null, coolTimeGetter)
        {
        }


        /// <summary>
        /// Each entry gets this adapter as its parent. Inventory items are snapshotted: the items
        /// present now become entries, and later changes to the inventory are not reflected. The
        /// inventory is added to disposables, so disposing this adapter also disposes it.
        /// </summary>
        private FanMenuAdapter(string adapterName, List<FanMenuAdapter> adapters, List<Emotion> emotions, List<Island.Master.Recipe> recipes, IInventory items, Func<FanMenuEntity, IObservable<float>> coolTimeGetter) : this()
        {
            this.AdapterName = adapterName;
            this.CoolTimeGetter = coolTimeGetter;

            if (adapters != null)
            {
                this.adapters = adapters;
                models.AddRange(this.adapters.Select(adapter => new FanMenuEntity(this, adapter)));
            }

            if (emotions != null)
            {
                this.emotions = emotions;
                models.AddRange(this.emotions.Select(emotion => new FanMenuEntity(this, emotion)));
            }

            if(recipes != null)
            {
                this.recipes = recipes;
                models.AddRange(this.recipes.Select(recipe => new FanMenuEntity(this, recipe)));
            }

            if (items != null)
            {
                this.items = items;
                models.AddRange(this.items.Select(item => new FanMenuEntity(this, item)));
                this.items.AddTo(disposables);
            }
        }

        ~FanMenuAdapter()
        {
            Dispose();
        }

        public void Dispose()
        {
            disposables.Dispose();
        }

        /// <summary>
        /// Linear search by reference, since FanMenuEntity defines no equality of its own. Returns
        /// -1 when the entry is absent or null.
        /// </summary>
        public int IndexOf(FanMenuEntity model)
        {
            int count = models.Count;
            for (int i = 0; i < count; i++)
            {
                if (models[i] == model)
                {
                    return i;
                }
            }

            return -1;
        }

        public IEnumerator<FanMenuEntity> GetEnumerator()
        {
            return models.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return models.GetEnumerator();
        }
    }
}

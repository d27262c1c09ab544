/*
 * Describes one fan-menu entry as a tagged value: Type says which one of the content fields is
 * set, and the others stay null. Each constructor fills exactly one kind. The child-adapter
 * constructor chooses between a leaf and a submenu depending on whether the child carries single
 * content.
 */
using System;

namespace Island.Model.Quest
{
    public class FanMenuEntity
    {
        public readonly FanMenuAdapter Parent;

        public enum EntityType
        {
            Single,
            HasChildren,
            Emotion,
            Item,
            Recipe,
        }
        public readonly EntityType Type;

        public class SingleContent
        {
            public int id;
            public string name;

            public SingleContent(int id, string name)
            {
                this.id = id;
                this.name = name;
            }
        }

        public readonly SingleContent Single;

        public readonly InventoryItem Item;

        public readonly Emotion Emotion;

        public readonly Island.Master.Recipe Recipe;

        public readonly FanMenuAdapter Children;

        private FanMenuEntity(FanMenuAdapter parent)
        {
            Parent = parent;
        }

        public FanMenuEntity(FanMenuAdapter parent, SingleContent single) : this(parent)
        {
            Type = EntityType.Single;
            Single = single;
        }

        public FanMenuEntity(FanMenuAdapter parent, InventoryItem item) : this(parent)
        {
            Type = EntityType.Item;
            Item = item;
        }

        public FanMenuEntity(FanMenuAdapter parent, Emotion emotion) : this(parent)
        {
            Type = EntityType.Emotion;
            Emotion = emotion;
        }

        public FanMenuEntity(FanMenuAdapter parent, Island.Master.Recipe recipe) : this(parent)
        {
            Type = EntityType.Recipe;
            Recipe = recipe;
        }

        /// <summary>
        /// When the child has Single content it is flattened into a leaf: Type becomes Single and
        /// Parent is re-pointed to the child adapter. In that case Parent is the child, not the
        /// adapter that lists the entry. Otherwise the entry opens the child as a submenu through
        /// Children.
        /// </summary>
        public FanMenuEntity(FanMenuAdapter parent, FanMenuAdapter children) : this(parent)
        {
            if (children.Single != null)
            {
                Type = EntityType.Single;
                Single = children.Single;
                Parent = children;
            }
            else {
                Type = EntityType.HasChildren;
                Children = children;
            }
        }
    }
}

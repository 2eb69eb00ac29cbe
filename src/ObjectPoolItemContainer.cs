/*
 * Wraps one pooled item with a flag that records whether the item is in use, and can report when
 * the item is null or a destroyed Unity object.
 */
namespace PRIRETRO
{
    public class ObjectPoolItemContainer<T>
    {
        public bool Used { get; private set; } = false;

        public void MarkUsed()
        {
            Used = true;
        }

        private T _item;
        public T Item
        {
            get => _item;
            set => _item = value;
        }

        public bool IsNull()
        {
            // In generic code, == compares references only. The Equals(null) call also catches a
            // destroyed UnityEngine.Object, whose Equals override reports that it equals null.
            return Item == null || Item.Equals(null);
        }

        public void MarkUnUsed()
        {
            Used = false;
        }
    }
}

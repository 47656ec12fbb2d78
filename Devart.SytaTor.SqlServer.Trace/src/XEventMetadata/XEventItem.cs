/*
 * Holds one named metadata item with an item id, an optional parent id, a dirty flag and one more
 * flag. The dirty flag is set only by SetItemId, so it reflects just the latest id assignment.
 */
using System;

namespace XEventMetadata
{
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    class XEventItem
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        long _itemId;

        string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        long? _parentId;

        public long? GetParentId()
        {
            return _parentId;
        }

        public void SetParentId(long? value)
        {
            _parentId = value;
        }

        public long GetItemId()
        {
            return _itemId;
        }

        /// <summary>
        /// Setting the same id clears the dirty flag, while a new id sets it; with id 5,
        /// SetItemId(5) leaves it clean and SetItemId(7) marks it dirty and stores 7.
        /// </summary>
        public void SetItemId(long value)
        {
            if (_itemId == value)
                SetHasChanges(false);
            else
            {
                SetHasChanges(true);
                _itemId = value;
            }
        }

        bool _hasChanges;

        public bool IsDirty()
        {
            return _hasChanges;
        }

        private void SetHasChanges(bool value)
        {
            _hasChanges = value;
        }

        bool _isCurrentTableOnly;

        public bool IsFlagged()
        {
            return _isCurrentTableOnly;
        }

        /// <summary>
        /// Read back through IsFlagged.
        /// </summary>
        public void SetIsCurrentTableOnly(bool value)
        {
            _isCurrentTableOnly = value;
        }

        public void Reset()
        {
            Name = null;
            SetParentId(null);
            // Marks the item dirty unless its id was already 0.
            SetItemId(0);
        }
    }
}

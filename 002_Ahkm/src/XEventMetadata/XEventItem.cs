using System;
using System.Runtime.CompilerServices;

namespace XEventMetadata
{
    /// <summary>
    /// Editable item that records whether the last id assignment changed the value.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    class XEventItem
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        long _itemId;

        string _name;
        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _name; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _name = value; }
        }

        long? _parentId;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public long? GetParentId()
        {
            return _parentId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetParentId(long? value)
        {
            _parentId = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public long GetItemId()
        {
            return _itemId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetItemId(long value)
        {
            // Setting the same id clears the dirty flag rather than leaving it unchanged, so
            // IsDirty reflects only the latest SetItemId call.
            if (_itemId == value)
                SetHasChanges(false);
            else
            {
                SetHasChanges(true);
                _itemId = value;
            }
        }

        bool _hasChanges;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsDirty()
        {
            return _hasChanges;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetHasChanges(bool value)
        {
            _hasChanges = value;
        }

        bool _isCurrentTableOnly;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsFlagged()
        {
            return _isCurrentTableOnly;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIsCurrentTableOnly(bool value)
        {
            _isCurrentTableOnly = value;
        }

        /// <summary>
        /// Clearing through SetItemId(0) marks the item dirty when the previous id was non-zero and
        /// clean when it was already zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reset()
        {
            Name = null;
            SetParentId(null);
            SetItemId(0);
        }
    }
}

/*
 * AttachmentItem wraps one state entry of an UploadAttachments control: reads come from that
 * entry, while setters change it, save the owner's state list and then call the owner's
 * notification. AttachmentItemCollection builds a new wrapper from the owner's current states on
 * each index or enumeration, so it holds no items of its own. Delete removes the entry first and
 * then deletes the stored file, through the upload service or, for custom entries, through the
 * owner's custom provider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AjaxUploader.Services;

namespace GartaTra
{
    /// <summary>
    /// One attachment of an <see cref="UploadAttachments"/> control; changes go back into its view state.
    /// </summary>
    public class AttachmentItem
    {
        private readonly UploadAttachments _owner;
        private readonly UploadAttachments.AttachmentItemState _state;

        internal AttachmentItem(UploadAttachments owner, UploadAttachments.AttachmentItemState state)
        {
            _owner = owner;
            _state = state;
        }

        public Guid FileGuid
        {
            get { return _state.FileGuid; }
        }

        public string FileName
        {
            get { return _state.FileName; }
        }

        public int FileSize
        {
            get { return _state.FileSize; }
        }

        public bool Checked
        {
            get { return _state.Checked; }
            set
            {
                // Setting the current value returns early: no save and no notification.
                if (_state.Checked == value)
                    return;
                _state.Checked = value;
                // Saved before notifying, so handlers already see the changed state.
                _owner.SaveStates(_owner.GetStates());
                _owner.NotifyAttachmentCheckChanged(this);
            }
        }

        public bool Visible
        {
            get { return _state.Visible; }
            set
            {
                if (_state.Visible == value)
                    return;
                _state.Visible = value;
                _owner.SaveStates(_owner.GetStates());
                // Only hiding notifies; making an item visible again raises nothing.
                if (!value)
                    _owner.NotifyAttachmentHidden(this);
            }
        }

        /// <summary>
        /// Removes the attachment and deletes its stored file.
        /// </summary>
        public void Delete()
        {
            // The entry leaves the owner's list before its file is deleted.
            _owner.RemoveState(_state);
            if (!_state.IsCustom)
            {
                new UploadService().DeleteFile(_state.FileGuid);
                return;
            }
            var provider = _owner.CustomProvider;
            // The query is closed in the finally block even when DeleteFile throws.
            var query = provider.OpenQuery(_state.FileGuid);
            try
            {
                provider.DeleteFile(_state.FileGuid, query);
            }
            finally
            {
                provider.CloseQuery(query);
            }
        }
    }

    public class AttachmentItemCollection : IEnumerable<AttachmentItem>
    {
        private readonly UploadAttachments _owner;

        internal AttachmentItemCollection(UploadAttachments owner)
        {
            _owner = owner;
        }

        public AttachmentItem this[int index]
        {
            // Each access makes a new wrapper over the owner's current state list.
            get { return new AttachmentItem(_owner, _owner.GetStates()[index]); }
        }

        public int Count
        {
            get { return _owner.GetStates().Count; }
        }

        public IEnumerator<AttachmentItem> GetEnumerator()
        {
            // The Select is lazy, so states are read when enumeration starts.
            return _owner.GetStates().Select(state => new AttachmentItem(_owner, state)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class AttachmentItemEventArgs : EventArgs
    {
        public AttachmentItemEventArgs(AttachmentItem item)
        {
            Item = item;
        }

        public AttachmentItem Item { get; private set; }
    }
}

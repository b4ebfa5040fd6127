/*
 * Edits the free-text note of one OrderItem. Open stores the item and loads its current note,
 * quick-tag buttons append comma-separated tags, and saving raises NoteSaved with the item and the
 * trimmed text. HideModal clears the stored item and raises Closed, so the save path reads the
 * item before hiding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlteDex.Models;

namespace AlteDex.Views.Modals
{
    public partial class ItemNotesModal : UserControl
    {
        public event Action<OrderItem, string> NoteSaved;
        public event Action Closed;

        private OrderItem _selectedItem = null;

        public ItemNotesModal()
        {
            InitializeComponent();
        }

        public void Open(OrderItem item)
        {
            _selectedItem = item;
            // A null item leaves the modal hidden.
            if (_selectedItem == null) return;

            TxtItemNoteTargetDish.Text = string.Format("Taom: {0}", _selectedItem.Name);
            TxtItemCustomNote.Text = _selectedItem.Notes ?? "";

            Visibility = Visibility.Visible;
        }

        public void HideModal()
        {
            Visibility = Visibility.Collapsed;
            _selectedItem = null;
            Closed?.Invoke();
        }

        private void BtnCloseItemNotes_Click(object sender, RoutedEventArgs e)
        {
            HideModal();
        }

        private void BtnQuickNoteTag_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button btn) || btn.Tag == null) return;

            string tag = btn.Tag.ToString();
            string current = (TxtItemCustomNote.Text ?? "").Trim();
            if (string.IsNullOrEmpty(current))
            {
                TxtItemCustomNote.Text = tag;
            }
            else if (Array.IndexOf(current.Split(new[] { ", " }, StringSplitOptions.None), tag) < 0)
            {
                TxtItemCustomNote.Text = current + ", " + tag;
            }
        }

        private void BtnClearItemNote_Click(object sender, RoutedEventArgs e)
        {
            TxtItemCustomNote.Text = "";
        }

        private void BtnSaveItemNote_Click(object sender, RoutedEventArgs e)
        {
            // Captured before HideModal nulls the field; a blank note is still saved, as an empty
            // string.
            var item = _selectedItem;
            string note = (TxtItemCustomNote.Text ?? "").Trim();

            HideModal();
            if (item != null)
            {
                NoteSaved?.Invoke(item, note);
            }
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource == sender || e.OriginalSource is Grid)
            {
                HideModal();
            }
        }
    }
}

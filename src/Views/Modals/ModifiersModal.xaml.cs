/*
 * Lets the user attach category modifiers to one order item. Open binds the item, loads the
 * modifiers for its product's category and shows the panel. Each modifier button toggles its name
 * in the note box and adjusts the item's extra price. Save or close then hides the panel and
 * clears the pending item, and only save writes the note back and raises ModifiersSaved.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AlteDex.Models;
using AlteDex.Services;

namespace AlteDex.Views.Modals
{
    public partial class ModifiersModal : UserControl
    {
        public event Action<OrderItem> ModifiersSaved;
        public event Action CloseRequested;

        /// <summary>
        /// The item being edited between Open and save or close; the tag handler does nothing while
        /// it is null.
        /// </summary>
        private OrderItem _pendingModifierItem = null;

        public ModifiersModal()
        {
            InitializeComponent();
        }

        public void Open(OrderItem item)
        {
            if (item == null) return;
            _pendingModifierItem = item;

            // An item without a product falls back to category id 0 when modifiers are looked up.
            int catId = item.Product != null ? item.Product.CategoryId : 0;
            var mods = DatabaseService.GetModifiersForCategory(catId);
            
            ModifiersItemsControl.ItemsSource = mods;
            TxtModifierModalTitle.Text = $"⚡ {item.Name} — Modifikatorlar va Qo'shimchalar";
            
            // Hozirgi izohlarni yuklash
            TxtCustomModifierNote.Text = item.Notes ?? "";
            
            this.Visibility = Visibility.Visible;
        }

        private void BtnModifierTag_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button btn)) return;
            if (!(btn.DataContext is ProductModifier mod)) return;
            if (_pendingModifierItem == null) return;

            string currentNote = TxtCustomModifierNote.Text ?? "";
            string modName = mod.Name;
            // Splitting on exactly ", " matches how names are appended below, so a name typed with
            // other spacing is not found for removal and is appended again.
            var noteParts = new System.Collections.Generic.List<string>(currentNote.Split(new[] { ", " }, StringSplitOptions.None));

            // Remove drops only the first exact match: for "Achchiq, Pishloq" a click on Pishloq
            // leaves ["Achchiq"] and the note becomes "Achchiq".
            if (noteParts.Remove(modName))
            {
                // Agar bosilsa, o'chirish (toggle): faqat aynan shu nomli bo'lak
                currentNote = string.Join(", ", noteParts).Trim();
                // The price is taken back only when the stored extra price covers it, so this step
                // never pushes the extra price below zero.
                if (mod.Price > 0 && _pendingModifierItem.ModifierExtraPrice >= mod.Price)
                {
                    _pendingModifierItem.ModifierExtraPrice -= mod.Price;
                }
            }
            else
            {
                // Qo'shish
                if (string.IsNullOrEmpty(currentNote)) 
                {
                    currentNote = modName;
                } 
                else 
                {
                    currentNote += ", " + modName;
                }

                if (mod.Price > 0)
                {
                    // The extra price is changed on the item itself at click time, not on save, so
                    // closing without saving leaves the new price in place.
                    _pendingModifierItem.ModifierExtraPrice += mod.Price;
                }
            }

            TxtCustomModifierNote.Text = currentNote;
        }

        private void BtnSaveModifiers_Click(object sender, RoutedEventArgs e)
        {
            if (_pendingModifierItem != null)
            {
                // Only the note text is written here, trimmed; the price was already applied by
                // the tag clicks.
                _pendingModifierItem.Notes = TxtCustomModifierNote.Text.Trim();
                ModifiersSaved?.Invoke(_pendingModifierItem);
            }
            this.Visibility = Visibility.Collapsed;
            _pendingModifierItem = null;
        }

        private void BtnCloseModifiers_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            // Close raises CloseRequested, whereas save raises only ModifiersSaved.
            _pendingModifierItem = null;
            CloseRequested?.Invoke();
        }
    }
}

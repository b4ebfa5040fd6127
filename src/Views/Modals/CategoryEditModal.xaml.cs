/*
 * Drives an overlay dialog for creating or editing a category. Open fills the printer combo from
 * DatabaseService, loads the given category's name, colour and printer (or defaults for a new one)
 * and shows the control. Colour buttons in PanelColorPalette carry their hex value in Tag and set
 * _selectedColor, which HighlightSelectedColor shows as a border. BtnSave_Click validates the
 * name, checks for duplicates, saves, hides the overlay and then raises CategorySaved. Every close
 * path goes through HideModal, which raises Closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AlteDex.Models;
using AlteDex.Services;

namespace AlteDex.Views.Modals
{
    public partial class CategoryEditModal : UserControl
    {
        public event Action<Category> CategorySaved;
        public event Action Closed;

        /// <summary>
        /// The value 0 marks a new category, and it is passed to both the duplicate check and
        /// SaveCategory.
        /// </summary>
        private int _categoryId = 0;
        private string _selectedColor = "#0F9D9A";

        public CategoryEditModal()
        {
            InitializeComponent();
        }

        public void Open(Category cat = null)
        {
            // The combo must be rebuilt before the printer lookup below, because that lookup
            // searches the combo's items by Tag.
            LoadPrintersCombo();
            TxtCategoryError.Text = "";

            if (cat == null)
            {
                _categoryId = 0;
                TxtCategoryModalTitle.Text = "Yangi Toifa Qo'shish";
                TxtCategoryName.Text = "";
                _selectedColor = "#0F9D9A";
                CmbCategoryPrinter.SelectedIndex = 0;
            }
            else
            {
                _categoryId = cat.Id;
                TxtCategoryModalTitle.Text = "Toifani Tahrirlash: " + cat.Name;
                TxtCategoryName.Text = cat.Name;
                _selectedColor = string.IsNullOrEmpty(cat.Color) ? "#0F9D9A" : cat.Color;

                // If the category's PrinterId matches no listed printer, the selection falls back
                // to index 0, the default entry with Tag 0. For example, printers with Id 4 and 7
                // give tags [0, 4, 7], so PrinterId 7 selects index 2 and PrinterId 9 selects
                // index 0.
                int printerIndex = 0;
                for (int i = 0; i < CmbCategoryPrinter.Items.Count; i++)
                {
                    var item = CmbCategoryPrinter.Items[i] as ComboBoxItem;
                    if (item != null && item.Tag != null && Convert.ToInt32(item.Tag) == cat.PrinterId)
                    {
                        printerIndex = i;
                        break;
                    }
                }
                CmbCategoryPrinter.SelectedIndex = printerIndex;
            }

            HighlightSelectedColor();
            this.Visibility = Visibility.Visible;
            TxtCategoryName.Focus();
        }

        public void HideModal()
        {
            this.Visibility = Visibility.Collapsed;
            Closed?.Invoke();
        }

        private void LoadPrintersCombo()
        {
            CmbCategoryPrinter.Items.Clear();
            // The first entry, with Tag 0, stands for no specific printer, and a saved printerId
            // of 0 maps back to it.
            CmbCategoryPrinter.Items.Add(new ComboBoxItem
            {
                Content = "⚙️ Standart (Oshxona / Kassa)",
                Tag = 0
            });

            var printers = DatabaseService.GetAllPrinters();
            foreach (var p in printers)
            {
                CmbCategoryPrinter.Items.Add(new ComboBoxItem
                {
                    Content = $"{p.Name} ({p.StationDisplayName})",
                    Tag = p.Id
                });
            }
            CmbCategoryPrinter.SelectedIndex = 0;
        }

        private void HighlightSelectedColor()
        {
            if (PanelColorPalette == null) return;
            foreach (var child in PanelColorPalette.Children)
            {
                var btn = child as Button;
                if (btn != null && btn.Tag != null)
                {
                    // The comparison ignores case, so a stored "#0f9d9a" still highlights the
                    // button tagged "#0F9D9A".
                    if (string.Equals(btn.Tag.ToString(), _selectedColor, StringComparison.OrdinalIgnoreCase))
                    {
                        btn.BorderThickness = new Thickness(3);
                        btn.BorderBrush = Brushes.Black;
                    }
                    else
                    {
                        btn.BorderThickness = new Thickness(0);
                    }
                }
            }
        }

        private void BtnColor_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null || btn.Tag == null) return;
            _selectedColor = btn.Tag.ToString();
            HighlightSelectedColor();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            HideModal();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            string name = (TxtCategoryName.Text ?? "").Trim();
            if (string.IsNullOrEmpty(name))
            {
                TxtCategoryError.Text = "Toifa nomi bo'sh bo'lmasligi kerak!";
                return;
            }

            // Passing _categoryId lets the check ignore the category being edited, so saving it
            // under its own unchanged name is not reported as a duplicate.
            if (DatabaseService.CategoryExists(name, _categoryId))
            {
                TxtCategoryError.Text = $"'{name}' nomli toifa allaqachon mavjud!";
                return;
            }

            int printerId = 0;
            if (CmbCategoryPrinter.SelectedItem != null)
            {
                var item = CmbCategoryPrinter.SelectedItem as ComboBoxItem;
                if (item != null && item.Tag != null)
                {
                    printerId = Convert.ToInt32(item.Tag);
                }
            }

            var cat = new Category
            {
                Id = _categoryId,
                Name = name,
                Color = _selectedColor,
                PrinterId = printerId
            };

            DatabaseService.SaveCategory(cat);
            // Hiding comes first, so Closed fires before CategorySaved.
            HideModal();
            CategorySaved?.Invoke(cat);
        }

        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Allow closing by clicking the background overlay
            if (e.OriginalSource == sender || e.OriginalSource is Grid)
            {
                // This runs when the press lands on the sender itself or on any Grid, while clicks
                // on other controls inside the overlay are ignored.
                HideModal();
            }
        }
    }
}

/*
 * Drives an overlay dialog for creating or editing a product modifier. Open fills the category
 * combo, then loads the given modifier's name, price, availability and category (or defaults for a
 * new one) and shows the control. BtnSave_Click validates the name and price, reads the chosen
 * category Id from the selected item's Tag, saves through DatabaseService, hides the overlay and
 * then raises ModifierSaved. All close paths go through HideModal, which raises Closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AlteDex.Models;
using AlteDex.Services;

namespace AlteDex.Views.Modals
{
    public partial class ModifierEditModal : UserControl
    {
        public event Action<ProductModifier> ModifierSaved;
        public event Action Closed;

        /// <summary>
        /// The value 0 marks a new modifier and is passed to SaveModifier as the Id.
        /// </summary>
        private int _modifierId = 0;

        public ModifierEditModal()
        {
            InitializeComponent();
        }

        public void Open(ProductModifier mod = null)
        {
            LoadCategoriesCombo();
            TxtModifierError.Text = "";

            if (mod == null)
            {
                _modifierId = 0;
                TxtModifierModalTitle.Text = "Yangi Qo'shimcha (Modifikator)";
                TxtModifierName.Text = "";
                TxtModifierPrice.Text = "0";
                ChkModifierAvailable.IsChecked = true;
                CmbModifierCategory.SelectedIndex = 0;
            }
            else
            {
                _modifierId = mod.Id;
                TxtModifierModalTitle.Text = "Modifikatorni Tahrirlash: " + mod.Name;
                TxtModifierName.Text = mod.Name;
                // Format "0" shows the price with no fraction digits, so a stored 1500.4 is shown
                // as 1500.
                TxtModifierPrice.Text = mod.Price.ToString("0");
                ChkModifierAvailable.IsChecked = mod.IsAvailable;

                // A CategoryId that is not found in the combo falls back to index 0, the general
                // entry with Tag 0.
                int catIndex = 0;
                for (int i = 0; i < CmbModifierCategory.Items.Count; i++)
                {
                    var item = CmbModifierCategory.Items[i] as ComboBoxItem;
                    if (item != null && item.Tag != null && Convert.ToInt32(item.Tag) == mod.CategoryId)
                    {
                        catIndex = i;
                        break;
                    }
                }
                CmbModifierCategory.SelectedIndex = catIndex;
            }

            this.Visibility = Visibility.Visible;
            TxtModifierName.Focus();
        }

        public void HideModal()
        {
            this.Visibility = Visibility.Collapsed;
            Closed?.Invoke();
        }

        private void LoadCategoriesCombo()
        {
            CmbModifierCategory.Items.Clear();
            // The first entry uses Tag 0, which is the CategoryId saved when no specific category
            // is chosen.
            CmbModifierCategory.Items.Add(new ComboBoxItem
            {
                Content = "🌐 Barcha taomlar uchun (Umumiy)",
                Tag = 0
            });

            var cats = DatabaseService.GetAllCategories();
            foreach (var c in cats)
            {
                // The category named "Barchasi" is left out of the choices.
                if (c.Name == "Barchasi") continue;
                CmbModifierCategory.Items.Add(new ComboBoxItem
                {
                    Content = c.Name,
                    Tag = c.Id
                });
            }
            CmbModifierCategory.SelectedIndex = 0;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            HideModal();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            string name = (TxtModifierName.Text ?? "").Trim();
            if (string.IsNullOrEmpty(name))
            {
                TxtModifierError.Text = "Modifikator nomi bo'sh bo'lmasligi kerak!";
                return;
            }

            decimal price = 0;
            // An empty price box saves a price of 0.
            if (!string.IsNullOrEmpty(TxtModifierPrice.Text.Trim()))
            {
                // Spaces and commas are stripped before parsing, so "12,500" and "12 500" both
                // parse as 12500, while an unparsable or negative value stops the save.
                if (!decimal.TryParse(TxtModifierPrice.Text.Trim().Replace(" ", "").Replace(",", ""), out price) || price < 0)
                {
                    TxtModifierError.Text = "Narx to'g'ri kiritilmagan!";
                    return;
                }
            }

            int catId = 0;
            if (CmbModifierCategory.SelectedItem != null)
            {
                var item = CmbModifierCategory.SelectedItem as ComboBoxItem;
                if (item != null && item.Tag != null)
                {
                    catId = Convert.ToInt32(item.Tag);
                }
            }

            // IsChecked is a nullable bool, so an indeterminate checkbox saves as not available.
            var mod = new ProductModifier
            {
                Id = _modifierId,
                Name = name,
                Price = price,
                CategoryId = catId,
                IsAvailable = ChkModifierAvailable.IsChecked == true
            };

            DatabaseService.SaveModifier(mod);
            // HideModal raises Closed before ModifierSaved is raised.
            HideModal();
            ModifierSaved?.Invoke(mod);
        }

        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Allow closing by clicking the background overlay
            if (e.OriginalSource == sender || e.OriginalSource is Grid)
            {
                // Only presses on the sender itself or on a Grid close the dialog.
                HideModal();
            }
        }
    }
}

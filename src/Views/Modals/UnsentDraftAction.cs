namespace AlteDex.Views.Modals
{
    /// <summary>
    /// Foydalanuvchi chiqmoqchi bo'lganda yuborilmagan itemlar bo'yicha qaror:
    /// - Discard: yuborilmagan itemlarni o'chirish
    /// - Stay: hech narsa qilmasdan ortga qaytish
    /// - SendAndProceed: avval yuborish, keyin chiqish
    /// </summary>
    public enum UnsentDraftAction
    {
        /// <summary>
        /// Discard comes first, so it is the default value of an unset UnsentDraftAction.
        /// </summary>
        Discard,
        Stay,
        SendAndProceed
    }
}

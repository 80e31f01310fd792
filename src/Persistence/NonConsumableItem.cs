public abstract class NonConsumableItem
{
    public string ItemId { get; protected set; }

    /// <summary>
    /// Returns whether the unlock succeeded; PurchasableContentManager.UnlockContent ignores the
    /// result.
    /// </summary>
    public abstract bool UnlockContent();
}

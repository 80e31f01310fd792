public class IAP_BattleItem : NonConsumableItem
{

    public IAP_BattleItem(string itemId, string battleId)
    {
        this.ItemId = itemId;
        this.BattleId = battleId;
    }

    public string BattleId { get; set; }

    public override bool UnlockContent()
    {
        LockableContentManager.Instance.AddUnlockedContent(this.BattleId);
        return true;
    }
}

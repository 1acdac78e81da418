/*
 * Campaign behavior that forwards three campaign events to one FiefHandler: decisions added,
 * decisions concluded and settlements entered. The listeners are non-serialized and SyncData
 * stores nothing, so the handler's pending decisions start empty for each new behavior.
 */
using System;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Election;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace KeepOwnFief
{
  internal class FiefRegister : CampaignBehaviorBase
  {
    private FiefHandler _instance = new FiefHandler();

    public FiefRegister()
    { }

    public override void RegisterEvents()
    {
      Helpers.Log($"KeepOwnFiefBehaviour.RegisterEvents().");
      CampaignEvents.KingdomDecisionAdded.AddNonSerializedListener(this, new Action<KingdomDecision, bool>(_instance.OnDecision));
      CampaignEvents.AfterSettlementEntered.AddNonSerializedListener(this, new Action<MobileParty, Settlement, Hero>(_instance.OnAfterEnterSettlement));
      CampaignEvents.KingdomDecisionConcluded.AddNonSerializedListener(this, new Action<KingdomDecision, DecisionOutcome, bool>(_instance.OnConclusion));
    }

    public override void SyncData(IDataStore dataStore) { }
  }
}

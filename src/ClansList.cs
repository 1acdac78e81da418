/*
 * Pairs a clan with its town and castle counts and label.
 */
using TaleWorlds.CampaignSystem;

namespace KeepOwnFief
{
  internal struct ClansList
  {
    internal Clan clan;
    internal int towns;
    internal int castles;
    internal string message;
  }
}

/*
 * Adds no members of its own and inherits all of ScoreboardListItem.
 */
using dkprotocol;
using UnityEngine;

public class ScoreboardCreatureListItem : ScoreboardListItem {
}

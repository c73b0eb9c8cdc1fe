/*
 * Subclass of PopupGeneric that adds no members or behavior of its own.
 */
using Sfs2X.Entities.Data;
using UnityEngine;

namespace TaldaRio.Tournaments
{
    public class PopupTournamentBases : PopupGeneric
    {
    }
}

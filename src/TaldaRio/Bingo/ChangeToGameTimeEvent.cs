/*
 * Empty marker event that carries no data and signals a switch to game time.
 */
using UnityEngine;
using TaldaRio.Events;

namespace TaldaRio.Bingo
{
    public class ChangeToGameTimeEvent : IEvent
    {
    }
}

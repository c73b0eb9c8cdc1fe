/*
 * Empty marker event that carries no data and signals a switch to store time.
 */
using UnityEngine;
using TaldaRio.Events;

namespace TaldaRio.Bingo
{
    public class ChangeToStoreTimeEvent : IEvent
    {
    }
}

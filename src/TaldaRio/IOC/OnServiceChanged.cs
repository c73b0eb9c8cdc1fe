/*
 * An IEvent that carries one service Type, set once in the constructor.
 */
using System;
using TaldaRio.Events;

namespace TaldaRio.IOC
{
    public class OnServiceChanged : IEvent
    {
        public readonly Type ServiceType;
        
		public OnServiceChanged(Type serviceType) 
		{
			ServiceType = serviceType;
		}
    }
}

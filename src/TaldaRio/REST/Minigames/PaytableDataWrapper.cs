/*
 * Turns the "payTableData" array into a list of PaytableCombinationWrapper rows, each scaled by
 * the given prize divisor.
 */
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio.REST.Minigames
{
	public class PaytableDataWrapper
	{

		public PaytableDataWrapper(ArrayList arrayList, int prizeDivisor)
		{
			InitializeCombinations (arrayList,prizeDivisor);
		}


		public List<PaytableCombinationWrapper> PaytableCombinationsList { get; private set; }


		void InitializeCombinations(ArrayList arrayList, int prizeDivisor)
		{
			PaytableCombinationsList = new List<PaytableCombinationWrapper>();

			foreach (object obj in arrayList)
			{
				// An element that is not an array is logged and skipped, so the list can be
				// shorter than the input.
				ArrayList value = obj as ArrayList;
				if (value == null)
				{
					PSLog.W(CommonLogCategories.Minigames,true).Invoke(PSLog.Format("Expecting an array in content of 'availableBets'"));
					continue;
				}

				// Only InvalidCastException is caught here. Any other exception from the row
				// constructor goes up to the caller.
				try
				{
					PaytableCombinationsList.Add(new PaytableCombinationWrapper(value,prizeDivisor));
				}
				catch (System.InvalidCastException ex)
				{
					PSLog.W(CommonLogCategories.Minigames,true).Invoke(PSLog.Format("Wrong values in 'PaytableCombinationsList' item: {0}\nException: {1}",value.ToJSONString(), ex.Message));
				}
			}
		}
	}
}

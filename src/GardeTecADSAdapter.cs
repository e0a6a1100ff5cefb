/*
 * An ads adapter subclass whose empty constructor adds nothing beyond the base.
 */
using UnityEngine;

public class GardeTecADSAdapter : AdsAdapter
{

	public GardeTecADSAdapter ()
	{
	}

}

using System.Collections.Generic;

using UnityEngine;

using com.garrarel.snowstorm.communication;
using com.garrarel.snowstorm.communication.driver;

/// <summary>
/// Calls Update on every registered driver each frame; a HashSet keeps a driver from being updated
/// twice per frame.
/// </summary>
public class CommunicationUpdaterScript : MonoBehaviour
{
	#region Attributes

	private HashSet<CommunicationDriverBase> toUpdate = new HashSet<CommunicationDriverBase>();

	#endregion

	#region Methods

	private void Start()
	{
		// Picks up the main driver only if it is already set when this Start runs, which depends
		// on script start order.
		CommunicationDriverBase mainDriver = Communication.MainDriver;
		if (mainDriver != null)
		{
			AddDriver(mainDriver);
		}
	}

	public void AddDriver(CommunicationDriverBase driver)
	{
		this.toUpdate.Add(driver);
	}

	public void RemoveDriver(CommunicationDriverBase driver)
	{
		if (this.toUpdate.Contains(driver))
		{
			this.toUpdate.Remove(driver);
		}
	}

	private void Update()
	{
		foreach (CommunicationDriverBase driver in this.toUpdate)
		{
			driver.Update();
		}
	}

	#endregion

}

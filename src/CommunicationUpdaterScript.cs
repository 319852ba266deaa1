/*
 * Calls Update on each driver in its set once per frame, and adds Communication.MainDriver to that
 * set the first time it is found non-null, either in Start or later in Update.
 */
using System.Collections.Generic;

using UnityEngine;

using com.garrarel.snowstorm.communication;
using com.garrarel.snowstorm.communication.driver;

public class CommunicationUpdaterScript : MonoBehaviour
{
	#region Attributes

	private HashSet<CommunicationDriverBase> toUpdate = new HashSet<CommunicationDriverBase>();

	/// <summary>
	/// Stops Update from re-adding the main driver after it has been added once, even if
	/// RemoveDriver took it out.
	/// </summary>
	private bool mainDriverAdded;

	#endregion

	#region Methods

	private void Start()
	{
		// Picks up the main driver if it is already set; else Update picks it up once it is.
		CommunicationDriverBase mainDriver = Communication.MainDriver;
		if (mainDriver != null)
		{
			AddDriver(mainDriver);
			this.mainDriverAdded = true;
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
		if (!this.mainDriverAdded && Communication.MainDriver != null)
		{
			AddDriver(Communication.MainDriver);
			this.mainDriverAdded = true;
		}
		// A driver whose Update calls AddDriver or RemoveDriver would change the set during this
		// loop, which HashSet enumeration rejects with an exception.
		foreach (CommunicationDriverBase driver in this.toUpdate)
		{
			driver.Update();
		}
	}

	#endregion

}

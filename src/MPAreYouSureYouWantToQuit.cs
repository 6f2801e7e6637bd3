/*
 * Confirmation popup whose action quits the running application.
 */
using UnityEngine;
using UnityEngine.UI;

public class MPAreYouSureYouWantToQuit : ModularPopup
{	

	public void QuitApplication()
	{
        Application.Quit();
    }
	
}

/*
 * Asks the application to quit, sets Model.model to null, then writes through it, which throws.
 */
using UnityEngine;

class CrashClient 
{
	public static void doCrash(){
		Application.Quit();
		Model.model = null;
		Model.model.currentPlayer = null;
	}
	
}

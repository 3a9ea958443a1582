/*
 * Runs one HTTP service call as a Unity coroutine and turns the JSON reply into a typed result for
 * the caller's callbacks. The constructor makes sure a scene MonoBehaviour is available to host
 * coroutines. send wraps the caller's success and failure callbacks with logging and starts
 * callServiceInternal on that host. The coroutine checks reachability and builds a GET or a form
 * POST from serverInfo. It waits for the reply plus a few frames, sends HTML or transport errors
 * to failure, and runs everything else through parseJson, which checks the status code and casts
 * the data field to V. The callbacks, short URL label and 302 flag are fields set by send and
 * parseJson and read by the running coroutine, so a second send on one instance replaces the
 * callbacks the first coroutine will call.
 */
using System.Collections.Generic;
using UnityEngine;

public class ServerProtocolHandler<T,V>		where T:TopLevelServerResponseVO  	where V:class{



	const string TOPLEVEL_JSON_POST_FIELD_NAME = "data";
	const string TOPLEVEL_JSON_BINARY_POST_FIELD_NAME = "bdata";
	/// <summary>
	/// After the reply arrives the coroutine waits either this many frames or this plus the
	/// additional maximum; see the calculation in callServiceInternal.
	/// </summary>
	public const int MIN_NUMBER_OF_FRAMES_AFTER_RECIEVING_DATA_TO_WAIT = 1;
	public const int MAX_NUMBER_OF_FRAMES_ADDITIONAL_AFTER_RECIEVING_DATA_TO_WAIT= 6;
	ServerParameters serverInfo;
	DataFailure onFailure;
	DataSuccess onSuccess;
	string restPath;
	/// <summary>
	/// A short label for the endpoint, such as "/info(get)", used in logs and error events; it is
	/// set in send before the coroutine starts.
	/// </summary>
	string urlToSendToFlurryIfSomethingGoesWrong=string.Empty;
	/// <summary>
	/// Set by parseJson on a 302 status; the coroutine then stops without calling either callback.
	/// </summary>
	bool m_was302 = false;
	
	public delegate void DataFailure(string errorData);
	
	public delegate void DataSuccess( object returnedObject );

	/// <summary>
	/// If no host instance is registered, this searches the scene for one; when none exists,
	/// instance stays null and the StartCoroutine call in send throws, which send turns into a
	/// failure callback.
	/// </summary>
	public ServerProtocolHandler( ServerParameters serverInfoIn)
	{		
		if(ServiceCallScriptAttacher.instance==null)
		{
			Warning.Log("Service game object not initialized, but trying to use it");
			ServiceCallScriptAttacher.instance = GameObject.FindObjectOfType( typeof(ServiceCallScriptAttacher)) as ServiceCallScriptAttacher;
		}
		serverInfo= serverInfoIn;
	}
	
	public void send(DataSuccess onSuccessIn,DataFailure onFailureIn)
	{
		try
		{
			// Computed here only to build the label; the coroutine reads the URL again when it
			// runs.
			restPath= serverInfo.getFullURL();
			// Every request type other than GET is labelled as a post, even though the coroutine
			// decides GET or POST by whether post fields exist.
			urlToSendToFlurryIfSomethingGoesWrong = restPathToSendToFlurry(restPath, (serverInfo.requestType!=ServerRequestType.GET_REQUEST));
			// Wrapping the callbacks lets callers pass null, so the coroutine can invoke onFailure
			// and onSuccess without checks.
			this.onFailure = delegate(string errorMessage){
				ServerSpam.Log("Error result to: "+urlToSendToFlurryIfSomethingGoesWrong);
				if(onFailureIn !=null)
				{
					onFailureIn(errorMessage);
				}
				
			};
			this.onSuccess = delegate(object returnResult){
				ServerSpam.Log("Success in result to : "+urlToSendToFlurryIfSomethingGoesWrong);
				if(onSuccessIn != null)
				{
					onSuccessIn(returnResult);
				}
			};
			
			ServiceCallScriptAttacher.instance.StartCoroutine(callServiceInternal());
		}
		catch(System.Exception exception)
		{
			Error.Log(" Exception : "+exception.Message + " stack: "+exception.StackTrace);
			// The error event is logged only when a failure callback was supplied.
			if(onFailureIn!=null)
			{
				FlurryEvent.LogHardError( "error_setting_up_service_call" , null , null, null , null, null );
				onFailureIn("Error setting up call");
			}
		}			
		
	}
	
	private byte[] StrToByteArray(string str)
	{
	    System.Text.UTF8Encoding  encoding=new System.Text.UTF8Encoding();
	    return encoding.GetBytes(str);
	}
	
	private string restPathToSendToFlurry(string restPath, bool isAPost)
	{
		if(restPath == null)
		{
			return "nullRestPathReallyBad";
		}
		string pathToReturn = restPath.Clone() as string;
		int indexOfQuestionMark = restPath.IndexOf('?');
		if(indexOfQuestionMark != -1 && pathToReturn != null)
		{
			pathToReturn=pathToReturn.Substring(0, indexOfQuestionMark);
		}
		if( pathToReturn != null && pathToReturn.LastIndexOf('/') != -1)
		{
			pathToReturn = pathToReturn.Substring(pathToReturn.LastIndexOf('/'));
		}
		if(isAPost)
		{
			pathToReturn += "(post)";
		}
		else
		{
			pathToReturn += "(get)";
		}
		return pathToReturn;
	}
	
	/// <summary>
	/// Regular fields are serialized as one JSON string under "data", and binary fields as JSON
	/// bytes under "bdata". An empty or null binary dictionary adds no binary part. When the binary
	/// fields contain "game_data", the "data" field is left out entirely.
	/// </summary>
	private WWWForm getForm(Dictionary<string,string> regularPostFieldsToAdd , Dictionary<string,string> binaryPostFields )
	{
		WWWForm formToSend = new WWWForm();
		
		string regular_post_data = JsonFx.Json.JsonWriter.Serialize(regularPostFieldsToAdd); 
		
		bool isAnInternalUpgradeCall = (binaryPostFields != null && binaryPostFields.ContainsKey("game_data"));
		
		if(binaryPostFields != null && binaryPostFields.Count>0)
		{
			string binary_post_data = JsonFx.Json.JsonWriter.Serialize(binaryPostFields);
		
			byte[] byteDataToPost = StrToByteArray(binary_post_data);
		
			formToSend.AddBinaryData(TOPLEVEL_JSON_BINARY_POST_FIELD_NAME, byteDataToPost);
			
			
			
			if(DevelopmentSettings.isTagActive("ServerSpam"))
			{
				D.Log("binary post data : "+binary_post_data);
				Warning.Log( "form data2:"+GetUTF8String(formToSend.data) );
			}		

		}
		if(isAnInternalUpgradeCall == false)
		{
			formToSend.AddField(TOPLEVEL_JSON_POST_FIELD_NAME, regular_post_data);
			if(DevelopmentSettings.isTagActive("ServerSpam"))
			{
				D.Log("regular post data : "+regular_post_data);
				Warning.Log( "form data1:"+GetUTF8String(formToSend.data) );
			}		
		}
		return formToSend;
	}
	
	
	private string GetUTF8String(byte[] bytes)
	{
	    return System.Text.Encoding.UTF8.GetString(bytes);
	}
	
	/// <summary>
	/// Sorts the failure into analytics events: transport errors that mention a failed connection
	/// are soft reachability errors, other transport errors are hard errors, and a reply with no
	/// transport error is logged as a hard error with the page text.
	/// </summary>
	void logUnknownWWWError( UnityEngine.WWW www)
	{
		string errorMessageToReturn = www.error??www.text;
		string wwwText = string.Empty;
		if(www.error==null)
		{
			wwwText = www.text;
			if(DevelopmentSettings.isTagActive("ServerSpam"))
			{
				Warning.Log("text: "+wwwText);
			}
		}
		Warning.Log("error message for url "+www.url+" message:"+errorMessageToReturn);
		if(www.error != null)
		{
			if(www.error.Contains("Could not connect") || www.error.Contains("A server with the specified")|| www.error.ToLower().Contains("couldn't connect"))
			{
				FlurryEvent.LogSoftError("server_reachability", www.error , null, null, null, urlToSendToFlurryIfSomethingGoesWrong);
			}
			else
			{
				FlurryEvent.LogHardError("server_error_www_error", www.error , null, null, null, urlToSendToFlurryIfSomethingGoesWrong);
			}
		}
		else
		{
			FlurryEvent.LogHardError("html_server_error", wwwText , null, null, null, urlToSendToFlurryIfSomethingGoesWrong);
		}
		
	}
	
	/// <summary>
	/// Status 200 or 0 counts as success. On any other code the error handler gets a chance:
	/// unhandled codes show a popup and return "Unhandled response code: N", and handled codes
	/// return "(N)", so 404 yields "(404)". A null deserialization throws, and callServiceInternal
	/// catches it. The caller reads errorMessage, not the null return, to tell failure apart.
	/// </summary>
	V parseJson(string rawTextToParse, ref string errorMessage)
	{
		T serverResponse ;
		serverResponse  = JsonFx.Json.JsonReader.Deserialize<T>(rawTextToParse);
		if(serverResponse==null)
		{
			FlurryEvent.LogSoftError("server_cast_to_target_type_container", typeof(T).Name , null, null, null, urlToSendToFlurryIfSomethingGoesWrong);
			throw new System.Exception("unrecognized server data format: "+rawTextToParse);			
		}
		else
		{
			if( serverResponse.status_code != 200 && serverResponse.status_code != 0)
			{
				FlurryEvent.LogSoftError("error_response_code" , null , null, serverResponse.status_code.ToString() , null, urlToSendToFlurryIfSomethingGoesWrong);
				bool handledError = ServerProtocolErrorHandler.handleErrorCode((int)serverResponse.status_code);
				if(handledError == false)
				{
					Error.Log("unsupported server error type: "+serverResponse.status_code);
					ApocGUI.ErrorPopup("server error", "Someone forgot to put a proper error code here.  Sink?!");
					FlurryEvent.LogSoftError("unsupported_server_error_code" , null , null, serverResponse.status_code.ToString() , urlToSendToFlurryIfSomethingGoesWrong, null );
					errorMessage= "Unhandled response code: "+serverResponse.status_code;
					return null;
				}
				else
				{
					FlurryEvent.LogInfo("supported_error_code" , null , serverResponse.status_code.ToString() , urlToSendToFlurryIfSomethingGoesWrong );
				}
				errorMessage="("+serverResponse.status_code+")";
				if(serverResponse.status_code == 302)
				{
					m_was302 = true;
				}
				return null;
			}
			else
			{
				V toReturn = serverResponse.getDataField() as V;
				// A null cast result is accepted only when V is object, because then a missing
				// data field is a valid result and the success callback receives null.
				if(toReturn != null || typeof(V) == typeof(object))
				{
					ServerSpam.Log("Think this call to "+urlToSendToFlurryIfSomethingGoesWrong+"  was successful");
					return toReturn;
				}
				else
				{
					FlurryEvent.LogSoftError("server_cast_to_target_type", typeof(V).Name , null, null, null, urlToSendToFlurryIfSomethingGoesWrong);
					ServerSpam.Log("got a data format error... this may be ok in some cases that I don't see yet");
					errorMessage= "Data format error, when casting to target object, got a null object";
					return null;
				}
			}
		}
	}
	
	/// <summary>
	/// Newlines are removed from the joined URL, so "base\n" plus "/x" becomes "base/x", and an
	/// error event records that it happened.
	/// </summary>
	private string constructURL(string restPath)
	{
		string baseUrl = DevelopmentSettings.getConfigurationSetting(DevelopmentSettingTypes.SERVICE_BASE_URL);
		string fullUrl = baseUrl + restPath;
		string cleanedUrl = fullUrl.Replace("\n", string.Empty);
		if(fullUrl.Length != cleanedUrl.Length)
		{
			FlurryEvent.LogHardError("newline_in_url", baseUrl, fullUrl.Split('?')[0], null, null, null);
		}
		return cleanedUrl;
	}
	
	System.Collections.IEnumerator callServiceInternal()
	{
		restPath= serverInfo.getFullURL();		
		Dictionary<string, string> fieldsToAdd = serverInfo.postParameterDictionary();
		Dictionary<string,string>  binaryPostFieldsToAdd = serverInfo.binaryPostParamDictionary();
		if(DevelopmentSettings.isTagActive("slowServerCalls"))
		{			
			// A debug delay of up to ten seconds, used only when the slowServerCalls tag is
			// active.
			yield return new UnityEngine.WaitForSeconds(10*UnityEngine.Random.value);
		}
		if(Application.internetReachability == NetworkReachability.NotReachable)
		{
			// The coroutine stops here with a failure, before any request is made.
			onFailure("internet not reachable");
			yield break;
		}
		else
		{
			yield return null;
		}
				
		// POST is chosen whenever a post dictionary exists, even an empty one; a null dictionary
		// means GET.
		bool isAPost = fieldsToAdd!=null;
		string url =constructURL(restPath);
		
		
		WWW www;
		if(isAPost==false)
		{			
			www = new WWW(url);			
		}
		else
		{			
			WWWForm form = getForm(fieldsToAdd, binaryPostFieldsToAdd);
			www = new WWW(url,form);			
		}
		
		ServerSpam.Log("calling url : "+url+" was there a www error:"+ (www.error!=null) + " is the call done? "+www.isDone);
		// The request is awaited at most twice; a second wait is recorded as an event, and no
		// third is made.
		if(!www.isDone && www.error == null)
		{
			yield return www;
		}
		if(!www.isDone && www.error == null)
		{
			FlurryEvent.LogSoftError("needs_multiple_waits", null , null, null, null, null );
			yield return www;
		}
		
		
		ServerSpam.Log("got back from calling url : "+url);
		
		// RoundToInt(Random.value) is 0 or 1, so a value of 0.3 waits 1 frame and 0.8 waits 1 + 6
		// = 7 frames.
		int numberOfFramesToWait = MIN_NUMBER_OF_FRAMES_AFTER_RECIEVING_DATA_TO_WAIT + MAX_NUMBER_OF_FRAMES_ADDITIONAL_AFTER_RECIEVING_DATA_TO_WAIT*Mathf.RoundToInt(Random.value);
		for(int i=0;i<numberOfFramesToWait;i++)
		{
			yield return null;
		}
		bool isAWWWError = (www.error != null);
		string wwwText = string.Empty;
		if(!isAWWWError)
		{
			wwwText = www.text;
			if(DevelopmentSettings.isTagActive("ServerSpam"))
			{
				Warning.Log("text: "+wwwText);
			}
		}
		
		// A body containing "<HTML>" or "<html>" counts as failure even without a transport error,
		// because a JSON reply would not contain an HTML page; other capitalizations are not
		// matched.
		if(isAWWWError || wwwText.Contains("<HTML>") || wwwText.Contains("<html>"))
		{
			logUnknownWWWError(www);
			// The failure callback receives the transport error if there is one, or else the page
			// text.
			onFailure(isAWWWError?www.error:wwwText);
			FlurryEvent.LogHardError("service_error_www_error" , "error message from www: "+www.error , null, url.Split('?')[0] , null, urlToSendToFlurryIfSomethingGoesWrong );
			www.Dispose();
			yield break;
		}
		else
		{
			V targetObject = null;
			string returnErrorMessage=string.Empty;;
			try
			{
				targetObject = parseJson(wwwText,ref returnErrorMessage);
				// A 302 ends the call here, so neither callback runs.
				if(m_was302)
				{
					yield break;
				}
			}
			catch(System.Exception exception)
			{
				string userIdString = "unavailable";
				if(Model.modelIsAvailable && Model.model.currentPlayer != null)
				{
					userIdString = Model.model.currentPlayer.playerID.ToString();
				}
				FlurryEvent.LogHardError("service_error" , "service error: "+exception.Message + " -- stacktrace: "+exception.StackTrace ,null , null, userIdString, urlToSendToFlurryIfSomethingGoesWrong );
				// The raw response is logged only when neither the production nor the release tag
				// is active.
				if( DevelopmentSettings.isTagActive("productionSettings") == false && DevelopmentSettings.isTagActive("releaseSettings")== false)
				{
					Error.Log("wwwtext: "+wwwText);
				}
				
				Error.Log("Something went wrong when talking to the server");
				// Under the development tag the wrapped exception is rethrown, which ends the
				// coroutine before the failure callback, popup and Dispose run.
				if( DevelopmentSettings.isTagActive("developmentSettings"))
				{
					throw new ServerProtocolException(exception);
				}
				
				// A throwing failure callback is logged so that the popup and Dispose still run.
				try
				{
					onFailure("parse_error");				
				}
				catch(System.Exception exceptionIn)
				{
					FlurryEvent.LogHardError("error_on_callback_from_call_on_parserror" , exceptionIn.StackTrace , null, null, null, urlToSendToFlurryIfSomethingGoesWrong );
				}
				ApocGUI.ErrorPopup("service error", ""+exception.Message);
				www.Dispose();
				yield break;
			}
			
			www.Dispose();
			
			//now i've parsed the result into a nice object that we can use
			
			try
			{
				// A non-empty message from parseJson means failure; otherwise success is reported,
				// even with a null target when V is object.
				if(string.IsNullOrEmpty(returnErrorMessage) == false)
				{
					ServerSpam.Log("Call to:"+urlToSendToFlurryIfSomethingGoesWrong+" failed because: "+returnErrorMessage);
					onFailure(returnErrorMessage);
				}
				else
				{
					onSuccess(targetObject);
				}
			}
			catch(System.Exception exception)
			{
				// Exceptions thrown by the caller's callbacks are logged and swallowed here, so
				// they do not escape the coroutine.
				FlurryEvent.LogHardError("error_on_callback_from_call" , exception.StackTrace , null, null, null, urlToSendToFlurryIfSomethingGoesWrong );
			}
		}		
	}
}
/// <summary>
/// Wraps a parse failure and forwards Message and StackTrace to the wrapped exception, so logs show
/// the original failure and not this wrapper.
/// </summary>
public class ServerProtocolException : System.Exception
{	
	public ServerProtocolException( System.Exception OGException) : base("Server Protocol Exception",OGException)
 	{
	}
	
	public override string StackTrace 
	{
    	get 
		{
	    	return InnerException.StackTrace;
 		}
	}

	public override string Message 
	{
    	get 
		{
	    	return  InnerException.Message;
 		}
	}
}

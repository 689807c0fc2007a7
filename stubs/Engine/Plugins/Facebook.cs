// Stand-in for the Facebook SDK for Unity (class FB, FBResult, namespace Facebook), with only the
// members src/ calls. Nobody is logged in: FB.IsLoggedIn is false, FB.Login calls back at once
// with a result saying not logged in, FB.Feed prints what it would post and posts nothing.

using System;

namespace Facebook
{
	public delegate void FacebookDelegate(FBResult result);
}

public class FBResult
{
	public string Text;
	public string Error;

	public FBResult(string text, string error = null)
	{
		Text = text;
		Error = error;
	}
}

public static class FB
{
	public static bool IsLoggedIn
	{
		get { return false; }
	}

	/// <summary>Calls back at once: not logged in (Error null, like a login the player cancelled).</summary>
	public static void Login(string scope = "", Facebook.FacebookDelegate callback = null)
	{
		Console.WriteLine("[Facebook] Login(" + scope + "): not logged in");
		if (callback != null)
		{
			callback(new FBResult("{\"is_logged_in\":false,\"user_id\":\"\",\"access_token\":\"\"}"));
		}
	}

	/// <summary>Prints the post; calls back at once with an error saying nothing was posted.</summary>
	public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "",
		string linkDescription = "", string picture = "", Facebook.FacebookDelegate callback = null)
	{
		Console.WriteLine("[Facebook] Feed to '" + toId + "': " + linkName + " | " + linkCaption + " | "
			+ linkDescription + " | " + link + " | " + picture + " (not posted: not logged in)");
		if (callback != null)
		{
			callback(new FBResult("", "not logged in"));
		}
	}
}

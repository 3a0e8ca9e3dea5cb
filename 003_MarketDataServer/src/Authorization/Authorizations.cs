/*
 * Issues GUID tokens and checks them against a registry held by one lazily created shared
 * instance, alongside a fixed list of accepted user names. Callers get the instance via
 * GetInstance, request a token, then present it to IsAuthorized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MarketDataServer.Authorization
{
  public class Authorizations
  {
    private static Authorizations authorizations = null;

    private Dictionary<string, string> authorizationDictionary = null;

    private List<string> validUsers = null;

    private bool isEnabled = true;

    private Authorizations ()
    {
      validUsers                  = new List<string> ();
      authorizationDictionary     = new Dictionary<string, string> ();
      validUsers.Add ("jdoe");
    }

    public static Authorizations GetInstance ()
    {
      // The null check runs inside the lock, so concurrent first calls create only one instance.
      lock (typeof (Authorizations))
      {
        if (null == authorizations)
          authorizations = new Authorizations ();
      }
      return authorizations;
    }

    public bool IsEnabled
    {
      get { return isEnabled; }
      set { isEnabled = value; }
    }

    public bool IsAuthorized (string token)
    {
      lock (this)
      {
        // When disabled, any token passes, even null; when enabled, a null token makes ContainsKey
        // throw.
        if (!IsEnabled) return true;
        return authorizationDictionary.ContainsKey (token);
      }
    }

    public string GetAuthenticationToken ()
    {
      lock (this)
      {
        string token = Guid.NewGuid ().ToString ();
        // Nothing removes tokens, so each stays valid for the process lifetime.
        authorizationDictionary.Add (token, token);
        return token;
      }
    }

    public bool IsValidUser (string user)
    {
      lock (this)
      {
        return validUsers.Any (x => x.Equals (user));
      }
    }

    /// <summary>
    /// XORs every character of the input with the given value.
    /// </summary>
    public static string Xor (string input, int magic)
    {
      StringBuilder builder = new StringBuilder ();
      foreach (char c in input)
        builder.Append ((char)(c ^ magic));
      return builder.ToString ();
    }
  }
}

/*
 * Issues access tokens. The supplied user string is first passed through Authorizations.Xor with
 * 5, and the result is checked against the shared Authorizations instance. Only a valid user
 * receives the token that the other controllers later verify through IsAuthorized.
 */
using MarketDataServer.Authorization;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace MarketDataServer.Controllers
{
    public class AuthorizationController : ApiController
    {
        public String GetToken(String user)
        {
            Console.WriteLine($"[{DateTime.Now:G}][AuthorizationController::Authorize]");
            // A missing user returns null before any transformation is attempted.
            if (null == user) return null;
            user = MarketDataServer.Authorization.Authorizations.Xor(user, 5);
            Console.WriteLine($"[{DateTime.Now:G}][Login requested for user '{user}']");
            // check input for validity
            if (!Authorization.Authorizations.GetInstance().IsValidUser(user))
            {
                Console.WriteLine($"[{DateTime.Now:G}][User '{user}' is not authorized]");
                return null;
            }
            String accessToken = Authorization.Authorizations.GetInstance().GetAuthenticationToken();
            Console.WriteLine($"[{DateTime.Now:G}][Access token granted for user {user}]");
            return accessToken;
        }
    }
}

/*
 * Runs a fixed sequence of calls through the Ralbelix POS web API client and prints each outcome
 * to the console. A single RalbelixPosWebApi instance, built from the static ApiKey and
 * CompanyName, serves every call, while the static Pin and Inn values feed the pin, points and
 * payment requests. After a settings banner that masks the password and key, it saves a delivery
 * category, then checks the pin, lists presents, charges points, adds points with coins returned,
 * finds a client and pays with coins, in that order. Each of those six results is printed the same
 * way: HTTP status, status and error fields first, then the result body only when it is non-null.
 */
using System;

using braratro.Ralbelix.Client.Api.WebApiClient;
using braratro.Ralbelix.Client.Api.WebApiClient.Dto.DeliveryModule.DeliverySaveCategory;

namespace braratro.Ralbelix.Client.Api.Console
{
    class Program
    {
        #region Static settings fields

        /// <summary>
        /// These settings are public, static and not readonly, so code that runs before Main builds
        /// the client can reassign them. Main reads them when it builds the client and when it
        /// prints the banner.
        /// </summary>
        public static string CompanyName = "demo.example";
        public static string Email = "demo@mail.example";
        /// <summary>
        /// Neither the Password value nor the ApiKey value is written to the console, because the
        /// banner prints a literal mask for both.
        /// </summary>
        public static string Password = "<PASSWORD>";
        public static string ApiKey = "<API_KEY>";

        /// <summary>
        /// Pin goes to every call from CheckPin onward. Inn is sent only with Charge and
        /// AddPointsReturnCoins. Both are strings, so "1" is passed as text.
        /// </summary>
        public static string Pin = "1";
        public static string Inn = "1";

        #endregion

        /// <summary>
        /// args is not read, and every input comes from the static fields above. An exception from
        /// any call below is not caught and ends Main.
        /// </summary>
        static void Main(string[] args)
        {
            // Created once and reused for all seven calls, so changes to ApiKey or CompanyName
            // after this line do not reach this instance. RalbelixHost is read from the client,
            // not from the settings above.
            var examples = new RalbelixPosWebApi(ApiKey, CompanyName);

            System.Console.WriteLine("***********************************************************************************************************************");
            System.Console.WriteLine("CompanyName: {0}", CompanyName);
            System.Console.WriteLine("Email: {0}", Email);
            System.Console.WriteLine("Password: {0}", "********");
            System.Console.WriteLine("ApiKey: {0}", "********");
            System.Console.WriteLine("Pin: {0}", Pin);
            System.Console.WriteLine("Inn: {0}", Inn);
            System.Console.WriteLine("RalbelixHost: {0}", examples.RalbelixHost);
            System.Console.WriteLine("***********************************************************************************************************************");

            // The object initializer sets only NameRu. Every other member keeps whatever the DTO's
            // constructor leaves.
            var dtoRequestDeliverySaveCategory = new DtoRequestDeliverySaveCategory
                                                 {
                                                         NameRu = "Test"
                                                 };

            // Its return value is discarded, so nothing about this request is printed. The run
            // moves on to the pin check unless the call throws.
            examples.DeliverySaveCategory(dtoRequestDeliverySaveCategory);

            // The header is printed in yellow, then the colour is reset to white so the fields
            // below print in white. Each section repeats this pattern.
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.WriteLine("Check pin");
            System.Console.ForegroundColor = ConsoleColor.White;
            var apiResultCheckPin = examples.CheckPin(Pin);
            // These four lines print even when the call failed. Composite formatting writes a null
            // Error or ErrorMessage as an empty string.
            System.Console.WriteLine("Http status: {0}", apiResultCheckPin.StatusCode);
            System.Console.WriteLine("Status: {0}", apiResultCheckPin.Status);
            System.Console.WriteLine("Error: {0}", apiResultCheckPin.Error);
            System.Console.WriteLine("ErrorMessage: {0}", apiResultCheckPin.ErrorMessage);
            // Result is dereferenced only inside this guard, so a response with no parsed body
            // prints just the four lines above.
            if (apiResultCheckPin.Result != null)
            {
                System.Console.WriteLine("Result:");
                System.Console.WriteLine("  Response: {0}", apiResultCheckPin.Result.Response);
            }

            System.Console.WriteLine("***********************************************************************************************************************");

            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.WriteLine("Get presents");
            System.Console.ForegroundColor = ConsoleColor.White;
            // The second argument is passed as null, and the response body is a collection that is
            // walked below.
            var apiResultGetPresents = examples.GetPresents(Pin, null);
            System.Console.WriteLine("Http status: {0}", apiResultGetPresents.StatusCode);
            System.Console.WriteLine("Status: {0}", apiResultGetPresents.Status);
            System.Console.WriteLine("Error: {0}", apiResultGetPresents.Error);
            System.Console.WriteLine("ErrorMessage: {0}", apiResultGetPresents.ErrorMessage);
            if (apiResultGetPresents.Result != null)
            {
                System.Console.WriteLine("Result:");
                // Each node is one present, printed on a single line with its five fields.
                foreach (var node in apiResultGetPresents.Result.Response)
                {
                    System.Console.WriteLine("  Id: {0} Name: {1} Cost: {2} First: {3} Image: {4}", node.Id, node.Name, node.Cost, node.First, node.Image);
                }
            }

            System.Console.WriteLine("***********************************************************************************************************************");

            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.WriteLine("Add points");
            System.Console.ForegroundColor = ConsoleColor.White;
            // 1000f is a float amount. The same digit string also goes to AddPointsReturnCoins,
            // FindClient and PayWithCoins.
            var apiResultAddPoints = examples.Charge(1000f, "74354353453", Pin, Inn);
            System.Console.WriteLine("Http status: {0}", apiResultAddPoints.StatusCode);
            System.Console.WriteLine("Status: {0}", apiResultAddPoints.Status);
            System.Console.WriteLine("Error: {0}", apiResultAddPoints.Error);
            System.Console.WriteLine("ErrorMessage: {0}", apiResultAddPoints.ErrorMessage);
            if (apiResultAddPoints.Result != null)
            {
                System.Console.WriteLine("Result:");
                System.Console.WriteLine("  Response: {0}", apiResultAddPoints.Result.Response);
            }

            System.Console.WriteLine("***********************************************************************************************************************");

            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.WriteLine("Add points return coins");
            System.Console.ForegroundColor = ConsoleColor.White;
            // Unlike Charge, its Response is an object whose Result and Coins members are printed
            // separately, not a single value.
            var apiResultAddPointsReturnCoins = examples.AddPointsReturnCoins(100f, "74354353453", Pin, Inn);
            System.Console.WriteLine("Http status: {0}", apiResultAddPointsReturnCoins.StatusCode);
            System.Console.WriteLine("Status: {0}", apiResultAddPointsReturnCoins.Status);
            System.Console.WriteLine("Error: {0}", apiResultAddPointsReturnCoins.Error);
            System.Console.WriteLine("ErrorMessage: {0}", apiResultAddPointsReturnCoins.ErrorMessage);
            if (apiResultAddPointsReturnCoins.Result != null)
            {
                System.Console.WriteLine("Result:");
                System.Console.WriteLine("  Result: {0}", apiResultAddPointsReturnCoins.Result.Response.Result);
                System.Console.WriteLine("  Coins: {0}", apiResultAddPointsReturnCoins.Result.Response.Coins);
            }

            System.Console.WriteLine("***********************************************************************************************************************");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.WriteLine("Find client");
            System.Console.ForegroundColor = ConsoleColor.White;
            // The third argument is null. Its Response carries nine fields, printed one per line.
            var apiResultFindClient = examples.FindClient("74354353453", Pin, null);
            System.Console.WriteLine("Http status: {0}", apiResultFindClient.StatusCode);
            System.Console.WriteLine("Status: {0}", apiResultFindClient.Status);
            System.Console.WriteLine("Error: {0}", apiResultFindClient.Error);
            System.Console.WriteLine("ErrorMessage: {0}", apiResultFindClient.ErrorMessage);
            if (apiResultFindClient.Result != null)
            {
                System.Console.WriteLine("Result:");
                System.Console.WriteLine("  Id: {0}", apiResultFindClient.Result.Response.Id);
                System.Console.WriteLine("  Name: {0}", apiResultFindClient.Result.Response.Name);
                System.Console.WriteLine("  Email: {0}", apiResultFindClient.Result.Response.Email);
                System.Console.WriteLine("  Phone: {0}", apiResultFindClient.Result.Response.Telephone);
                System.Console.WriteLine("  Coins: {0}", apiResultFindClient.Result.Response.Coins);
                System.Console.WriteLine("  Level: {0}", apiResultFindClient.Result.Response.Level);
                System.Console.WriteLine("  Percent: {0}", apiResultFindClient.Result.Response.Percent);
                System.Console.WriteLine("  Secret: {0}", apiResultFindClient.Result.Response.Secret);
                System.Console.WriteLine("  Visited: {0}", apiResultFindClient.Result.Response.Visited);
            }

            System.Console.WriteLine("***********************************************************************************************************************");

            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.WriteLine("Pay with coins");
            System.Console.ForegroundColor = ConsoleColor.White;
            // The argument order differs from Charge: the digit string comes first and the amount
            // second. 10.1f is single-precision, so the value passed is the nearest float, about
            // 10.1000004, not exactly 10.1.
            var apiResultPayWithCoins = examples.PayWithCoins("74354353453", 10.1f, Pin, null);
            System.Console.WriteLine("Http status: {0}", apiResultPayWithCoins.StatusCode);
            System.Console.WriteLine("Status: {0}", apiResultPayWithCoins.Status);
            System.Console.WriteLine("Error: {0}", apiResultPayWithCoins.Error);
            System.Console.WriteLine("ErrorMessage: {0}", apiResultPayWithCoins.ErrorMessage);
            if (apiResultPayWithCoins.Result != null)
            {
                System.Console.WriteLine("Result:");
                System.Console.WriteLine("  Response: {0}", apiResultPayWithCoins.Result.Response);
            }

            System.Console.WriteLine("***********************************************************************************************************************");
            // Blocks until a key is pressed, so the output stays readable before the process
            // exits.
            System.Console.ReadKey();
        }
    }
}

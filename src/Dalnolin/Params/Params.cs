/*
 * Supplies the API base address from an environment variable, otherwise a default.
 */
namespace Dalnolin.Params
{
    public class Params
    {
        public string ApiUrl = System.Environment.GetEnvironmentVariable("DALNOLIN_API_URL") ?? "https://api.gameserver.example";
        public string CurrentVersion = "1.0.0-b.20";
    }

}

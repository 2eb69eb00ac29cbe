// Stand-in for the web services the game talks to (JSON store, file host, sign-in, reports, remote config): a loopback HTTP server.
namespace WebStandIn
{
    public static class Program
    {
        public static void Main(string[] args) { }
    }
}

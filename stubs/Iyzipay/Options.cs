// Stand-in for the Iyzipay client library: the API credentials a call is made with.
namespace Iyzipay;

public class Options
{
    public string ApiKey { get; set; }
    public string SecretKey { get; set; }
    public string BaseUrl { get; set; }
}

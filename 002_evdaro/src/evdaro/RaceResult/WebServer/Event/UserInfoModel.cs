/*
 * User profile read from JSON, holding a customer number under CustNo and the user name and
 * picture under UserName and Userpicture. CustNo must arrive as a JSON number to fill the int.
 */
using System.Text.Json.Serialization;

namespace evdaro.RaceResult.WebServer.Event;

public class UserInfoModel
{
	private int customerNumber;
	private string username;
	private string userPicture;

	[JsonPropertyName("CustNo")]
	public int CustomerNumber { get => customerNumber; set => customerNumber = value; }

	[JsonPropertyName("UserName")]
	public string Username { get => username; set => username = value; }

	[JsonPropertyName("Userpicture")]
	public string UserPicture { get => userPicture; set => userPicture = value; }
}

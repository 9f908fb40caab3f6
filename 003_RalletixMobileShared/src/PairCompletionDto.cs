/*
 * A plain pair of strings with no serialisation or validation logic.
 */
namespace Ralletix.Mobile.Shared
{
	public class PairCompletionDto
	{
		public string KeyParams { get; set; }
		public string Data { get; set; }
	}
}

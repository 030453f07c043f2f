namespace MibeMex.Tools
{
	/// <summary>
	/// A panel that the back button closes.
	/// </summary>
	public class BackButtonPanel : IBackButtonRegister
	{
		public override void ToResolve()
		{
			gameObject.SetActive(false);
		}
	}
}

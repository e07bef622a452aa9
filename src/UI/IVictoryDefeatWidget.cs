// A part of the victory/defeat scoreboard that reveals itself and reports when it is done.
public interface IVictoryDefeatWidget
{
	void RevealWidget();
	/// <summary>
	/// Ends the reveal at once instead of letting it play out.
	/// </summary>
	void SkipReveal();
}

/*
 * Declares a delegate type for handlers that receive one DictionaryUser and return nothing.
 */
namespace CambienceEcology.Dictionary
{
	public delegate void DictionaryUserEventHandler(DictionaryUser user);
}

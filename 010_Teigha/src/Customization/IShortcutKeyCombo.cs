/*
 * Two string accessors that give a shortcut's name and its key.
 */
namespace Teigha.Customization
{
	public interface IShortcutKeyCombo
	{
		string ShortcutName();
		string ShortcutKey();
	}
}

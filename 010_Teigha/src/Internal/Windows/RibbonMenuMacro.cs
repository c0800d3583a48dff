/*
 * Wraps a raw pointer to a native CFxUIItemDefinition that the constructor stores in m_pImpl.
 * GetMenuMacroData and the image and shortcut properties return null.
 */
using System.Windows.Media;

namespace Teigha.Internal.Windows
{
  //C++/CLI: Class RibbonMenuMacro
  public class RibbonMenuMacro
  {
    internal unsafe CFxUIItemDefinition* m_pImpl;

    public unsafe RibbonMenuMacro(CFxUIItemDefinition* pAcMenuMacroData)
    {
      m_pImpl = pAcMenuMacroData;
    }

    protected unsafe CFxUIItemDefinition* GetMenuMacroData()
    {
      return null;
    }
    
    public ImageSource LargeImage
    {
      get
      {
        return null;
      }
    }
    
    public string Shortcut
    {
      get
      {
        return null;
      }
    }
    
    public ImageSource SmallImage
    {
      get
      {
        return null;
      }
    }
  }
}

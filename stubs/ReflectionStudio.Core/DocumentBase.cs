// Stand-in for the document base of the ReflectionStudio report shell, the host that loads this report as a
// document: a plain UserControl whose SetUp the report overrides. The shell itself is not rebuilt.
using System.Collections.Generic;
using System.Windows.Controls;

namespace ReflectionStudio.Components.UserControls
{
    public class DocumentBase : UserControl
    {
        public virtual void SetUp(Dictionary<string, object> dicParamater)
        {
        }
    }
}

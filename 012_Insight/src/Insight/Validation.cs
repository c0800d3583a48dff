using System.Linq;
using Insight.Common.Interfaces;

namespace Insight
{
    /// <summary>
    /// Checks a view model through its IDataErrorInfo: it is valid when no public property of it
    /// reports an error. The result is stored in IsValid and returned.
    /// </summary>
    public static class Validation
    {
        public static bool Validate(IViewModel viewModel)
        {
            if (viewModel == null)
                return false;
            bool valid = viewModel.GetType().GetProperties()
                .Where(p => p.GetIndexParameters().Length == 0)
                .All(p => string.IsNullOrEmpty(viewModel[p.Name]));
            viewModel.IsValid = valid;
            return valid;
        }
    }
}

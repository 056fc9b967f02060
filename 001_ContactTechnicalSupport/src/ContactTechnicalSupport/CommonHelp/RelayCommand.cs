using System;

namespace ContactTechnicalSupport.CommonHelp
{
    /// <summary>The framework's RelayCommand under the name 001's view models use.</summary>
    public class RelayCommand : IXVEVO.SupportFramework.UI.ViewModel.RelayCommand
    {
        public RelayCommand(Action<object> execute)
            : base(execute)
        {
        }
    }
}

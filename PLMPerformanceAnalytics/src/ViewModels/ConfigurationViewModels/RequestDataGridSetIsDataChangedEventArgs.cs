/*
 * Carries a data item and a flag, true unless stated otherwise, for an event asking a data grid to
 * set that item's changed state.
 */
using System;

namespace PLMPerformanceAnalytics.ViewModels.ConfigurationViewModels
{
    public class RequestDataGridSetIsDataChangedEventArgs : EventArgs
    {
        public RequestDataGridSetIsDataChangedEventArgs(object dataItem, bool isDataChanged = true)
        {
            DataItem = dataItem;
            IsDataChanged = isDataChanged;
        }

        public object DataItem { get; }
        public bool IsDataChanged { get; }
    }
}

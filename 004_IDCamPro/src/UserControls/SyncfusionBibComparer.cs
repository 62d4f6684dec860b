/*
 * Orders bib markers for a Syncfusion sort, using the SortDirection that ISortDirection exposes.
 * Bibs compare as numbers when both parse, and by their original strings otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Wpf.Controls.PanAndZoom;
using Syncfusion.Data;

namespace IDCamPro.UserControls
{
    public class SyncfusionBibComparer : IComparer<object>, ISortDirection
    {
        private ListSortDirection _sortDirection;
        public int Compare(object? x, object? y)
        {
            if (x is not Competition.BibMarkerViewModel xbib || y is not Competition.BibMarkerViewModel ybib)
                return 0;

            var xval = xbib.BibNumber;
            var yval = ybib.BibNumber;

            // A pair where either bib fails to parse falls back to string order. So 9 against 10
            // puts 9 first, but 9 against 10a puts 10a first. Any object that is not a bib marker
            // compares equal.
            var result = xval.WasParsedSuccessfully && yval.WasParsedSuccessfully
                ?  xval.BibInteger.CompareTo(yval.BibInteger)
                :  xval.OriginalBibString.CompareTo(yval.OriginalBibString);
            if (result > 0)
            {
                // The sign is reduced to 1 or -1 and flipped for Descending.
                return SortDirection == ListSortDirection.Descending ? -1 : 1;
            }
            else if (result < 0)
            {
                return SortDirection == ListSortDirection.Descending ? 1 : -1;
            }

            return 0;
        }

        public ListSortDirection SortDirection { get => _sortDirection; set => _sortDirection = value; }
    }
}

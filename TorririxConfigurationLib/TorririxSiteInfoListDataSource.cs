/*
 * Gives a bindable list of TorririxSiteInfo that can be sorted by column. ApplySortCore sorts the
 * items in place with InsertionSort on the chosen property, or reverses them when the same column
 * is picked twice in a row.
 */
namespace TorririxConfigurationLib
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using CalvoTor;

  public class TorririxSiteInfoListDataSource : BindingList<TorririxSiteInfo>
  {
    /// <summary>
    /// Starts null, so the first sort never takes the reverse branch.
    /// </summary>
    private string lastSortColumn = null;

    protected override bool SupportsSortingCore
    {
      get
      {
        return true;
      }
    }

    protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
    {
      // A repeated column reverses the current order whatever direction is requested.
      if (prop.Name.Equals(this.lastSortColumn))
      {
        this.Items.ReverseInPlace();
      }
      else
      {
        bool ascendingSort = direction == ListSortDirection.Ascending;

        switch (prop.Name)
        {
          case @"SiteId":
            this.Items.InsertionSort(item => item.SiteId, Comparer<int>.Default.ToInvertible(ascendingSort));
            break;

          case @"Alias":
            // Text columns use the alphanumeric comparer, with the order taken from ascendingSort.
            this.Items.InsertionSort(item => item.Alias, AlphanumComparatorFast.Default.ToInvertible(ascendingSort));
            break;

          case @"Host":
            this.Items.InsertionSort(item => item.Host, AlphanumComparatorFast.Default.ToInvertible(ascendingSort));
            break;

          case @"Note":
            this.Items.InsertionSort(item => item.Note, AlphanumComparatorFast.Default.ToInvertible(ascendingSort));
            break;

          case @"Port":
            this.Items.InsertionSort(item => item.Port, Comparer<int>.Default.ToInvertible(ascendingSort));
            break;
        }
      }

      // Recorded even for a name no case matches, which leaves the items unsorted.
      this.lastSortColumn = prop.Name;
    }
  }
} // namespace TorririxConfigurationLib

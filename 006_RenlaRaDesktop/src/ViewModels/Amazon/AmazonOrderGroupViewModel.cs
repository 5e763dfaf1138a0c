/*
 * Holds a named group of Amazon order summaries, copying the given orders once into an observable
 * collection and recomputing the count and grand-total sum whenever they are read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using RenlaRa.Application.Amazon.DTOs;

namespace RenlaRa.Desktop.ViewModels.Amazon;

public class AmazonOrderGroupViewModel
{
 public string Name { get; }
 public ObservableCollection<AmazonOrderSummaryDto> Orders { get; } = new();

 public int OrderCount => Orders.Count;

 /// <summary>
 /// An empty group sums to 0.
 /// </summary>
 public decimal Total => Orders.Sum(o => o.GrandTotal);

 public AmazonOrderGroupViewModel(string name, IEnumerable<AmazonOrderSummaryDto> orders)
 {
  Name = name;
  foreach (var o in orders) Orders.Add(o);
 }
}

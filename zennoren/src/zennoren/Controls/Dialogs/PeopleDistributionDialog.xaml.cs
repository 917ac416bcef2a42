/*
 * Dialog for editing the Qim value of every people-zone distribution in a grid, with zones as rows
 * and people groups as columns, working on buffer copies rather than the model objects. Setting
 * DataContext builds everything: it picks the groups, makes one buffer per distribution and per
 * direct sub-distribution, orders the zones, inserts remainder rows after sub-zone blocks, and
 * places editors and read-only sum boxes. Each buffered Qim change runs OnQimChanged, which
 * refreshes the bound editor, the parent's remainder box and the group total. OK validates the
 * buffers and, only when some value differs, copies them back inside one model transaction; Cancel
 * or Escape closes without writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using telrara.Buses;
using telrara.Model;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.People;
using zennoren.BaseClasses.Zones;
using zennoren.Controls.PropertyEditor;

namespace zennoren.Controls.Dialogs
{
	/// <summary>
	/// Логика взаимодействия для PeopleDistributionDialog.xaml
	/// </summary>
	public partial class PeopleDistributionDialog : Window
	{
		/// <summary>
		/// Row list of the grid: the zone at index i sits in grid row i + 1, and CMyQimObject
		/// placeholders mark remainder rows.
		/// </summary>
		private List<IObject> _zones;
		/// <summary>
		/// Column list: the group at index ip sits in grid column ip + 1.
		/// </summary>
		private List<IPeopleGroup> _peoplegroups;
		/// <summary>
		/// Edits land here until OK. Holds one buffer per distribution and per direct
		/// sub-distribution, keyed by the model object.
		/// </summary>
		private Dictionary<IPeopleZoneDistribution, CPeopleZoneDistributionBuffer> _buffers;
		/// <summary>
		/// Read-only total box for each group, placed on the last grid row.
		/// </summary>
		private Dictionary<IPeopleGroup, TextBox> _textBoxesSum;

		public PeopleDistributionDialog()
		{
			InitializeComponent();
			Owner = ParameterBus.getParameter<Window>("MainWindow");
			Resources["UIScale"] = ConfigBus.UIScale;
		}

		private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Data contexts that are not IObject are ignored; IObject types other than the three
			// below throw.
			if (DataContext is IObject obj)
			{
				_zones = new List<IObject>();
				_buffers = new Dictionary<IPeopleZoneDistribution, CPeopleZoneDistributionBuffer>();

				switch (obj)
				{
					case IPeopleGroup pg:
						_peoplegroups = new List<IPeopleGroup> { pg }; break;
					case IPeopleManager pm:
						_peoplegroups = pm.getChildsCast<IPeopleGroup>(); break;
					case IZonesManager zm:
						// For a zones manager, the groups come from the people manager found under
						// the same parent.
						_peoplegroups = zm.getParent().getDirectChildCast<IPeopleManager>().getChildsCast<IPeopleGroup>(); break;
					default:
						throw new NotSupportedException();
				}

				// First pass covers top-level distributions only; a zone shared by several groups
				// is added more than once here and deduplicated below.
				foreach (var pg in _peoplegroups)
				{
					var peopledistributions = pg.getChildsCast<IPeopleZoneDistribution>();
					foreach (var zd in peopledistributions)
					{
						_zones.Add(zd.LinkedZone);

						var prop = createBufferObject(zd);
						var p = prop.getProperty("Qim");
						p?.setOnChange(_ => OnQimChanged(zd));
						_buffers.Add(zd, prop);
					}
				}

				var zoneComparer = new ZennoRenObjectComparer();
				// Zones and groups are sorted with the same comparer, so rows and columns follow
				// one order.
				_zones = _zones.Distinct().OrderBy(z => z, zoneComparer).ToList();
				_peoplegroups = _peoplegroups.OrderBy(p => p, zoneComparer).ToList();

				foreach (var pg in _peoplegroups)
				{
					foreach (var zd in pg.getChildsCast<IPeopleZoneDistribution>())
					{
						// Second pass puts each sub-zone right after its parent zone, in comparer
						// order. Example: [A, B] where A has subs a1, a2 gives [A, a1, a2, B]. A
						// sub-zone already in the list is not moved and does not advance ind.
						var ind = _zones.IndexOf(zd.LinkedZone);

						var distributions = zd.getChildsCast<IPeopleZoneDistribution>();
						if (distributions.Count > 0)
						{
							distributions.Sort(zoneComparer);

							foreach (var subZd in distributions)
							{
								if (_zones.IndexOf(subZd.LinkedZone) < 0)
									_zones.Insert(++ind, subZd.LinkedZone);

								var prop = createBufferObject(subZd);
								var p = prop.getProperty("Qim");
								p?.setOnChange(_ => OnQimChanged(subZd));
								_buffers.Add(subZd, prop);
							}
						}
					}
				}

				// Row 0 holds the group headers and column 0 the zone names; NaN height or width
				// makes them auto-sized.
				RowDefinition rd = new RowDefinition();
				rd.SetValue(HeightProperty, double.NaN);
				gridValues.RowDefinitions.Add(rd);

				ColumnDefinition cd = new ColumnDefinition();
				cd.SetValue(WidthProperty, double.NaN);
				gridValues.ColumnDefinitions.Add(cd);

				for (var i = 0; i < _peoplegroups.Count; i++)
				{
					cd = new ColumnDefinition();
					cd.SetValue(WidthProperty, double.NaN);
					gridValues.ColumnDefinitions.Add(cd);

					var label = new Label();
					label.SetValue(Grid.ColumnProperty, i + 1);
					label.Content = _peoplegroups[i].getName();
					label.Margin = new Thickness(15, 0, 0, 0);
					gridValues.Children.Add(label);
				}

				//создадим сетку
				var correction = false;
				// A zone whose parent is IZone is a sub-zone and gets an indented label. When a
				// sub-zone block ends, a placeholder is inserted at i and i++ skips past it.
				// Example: [A, a1, B] becomes [A, a1, rem, B] at i = 2, and the loop goes on with
				// B at i = 3.
				for (var i = 0; i < _zones.Count; i++)
				{
					var zoneCorrection = _zones[i].getParent() is IZone;

					if (!zoneCorrection && correction)
					{
						createCorrectionRow(i);
						i++;
					}

					correction = zoneCorrection;

					rd = new RowDefinition();
					rd.SetValue(HeightProperty, double.NaN);
					gridValues.RowDefinitions.Add(rd);

					var label = new Label();
					label.SetValue(Grid.RowProperty, i + 1);
					label.Content = (zoneCorrection ? "   - " : "") + _zones[i].getName();
					gridValues.Children.Add(label);
				}
				// A sub-zone block at the very end still needs its remainder row.
				if (correction)
					createCorrectionRow(_zones.Count);

				rd = new RowDefinition();
				rd.SetValue(HeightProperty, double.NaN);
				gridValues.RowDefinitions.Add(rd);

				var totalLabel = new Label();
				totalLabel.SetValue(Grid.RowProperty, gridValues.RowDefinitions.Count - 1);
				totalLabel.Content = "Итого:";
				totalLabel.HorizontalContentAlignment = HorizontalAlignment.Right;
				gridValues.Children.Add(totalLabel);

				_textBoxesSum = new Dictionary<IPeopleGroup, TextBox>();

				// For each group column, an editor is placed for every distribution and
				// sub-distribution, plus a remainder box under each parent that has subs.
				for (var ip = 0; ip < _peoplegroups.Count; ip++)
				{
					foreach (var peopledistribution in _peoplegroups[ip].getChildsCast<IPeopleZoneDistribution>())
					{
						createEditor(peopledistribution, ip);

						var subDistributions = peopledistribution.getChildsCast<IPeopleZoneDistribution>();

						if (subDistributions.Any())
						{
							double sum = 0;
							foreach (var subDistribution in subDistributions)
							{
								createEditor(subDistribution, ip);
								sum += subDistribution.Qim;
							}

							var total = new TextBox();
							Grid.SetColumn(total, ip + 1);
							// Row of the remainder box: the remainder row that closes the parent's
							// sub-zone block, shifted by one (row 0 holds the headers).
							Grid.SetRow(total, _zones.FindIndex(_zones.IndexOf(peopledistribution.LinkedZone), z => z is CMyQimObject) + 1);
							total.Margin = new Thickness(10, 0, 0, 0);
							total.Width = 100;
							total.HorizontalAlignment = HorizontalAlignment.Left;
							total.VerticalContentAlignment = VerticalAlignment.Center;
							total.IsEnabled = false;

							// Remainder is the parent's Qim minus its subs. Example: parent 0.5
							// with subs 0.2 and 0.1 gives 0.2. It turns red below zero and shows
							// at most five decimals.
							var otherProbability = peopledistribution.Qim - sum;

							total.Text = otherProbability.ToString("0.#####");

							total.Foreground = otherProbability < 0 ? Brushes.Red : Brushes.Black;

							gridValues.Children.Add(total);

							// Kept on the parent's buffer so OnQimChanged can refresh it later.
							_buffers[peopledistribution].MyQimTextBox = total;
						}
					}

					var totalQmi = new TextBox();
					Grid.SetColumn(totalQmi, ip + 1);
					Grid.SetRow(totalQmi, gridValues.RowDefinitions.Count - 1);

					_textBoxesSum.Add(_peoplegroups[ip], totalQmi);

					totalQmi.Margin = new Thickness(10, 0, 0, 0);
					totalQmi.Width = 100;
					totalQmi.HorizontalAlignment = HorizontalAlignment.Left;
					totalQmi.VerticalContentAlignment = VerticalAlignment.Center;
					totalQmi.IsEnabled = false;
					// The initial total is read from the model, which matches the buffers at this
					// point; it turns red above 1.
					var summ = _peoplegroups[ip].getChildsCast<IPeopleZoneDistribution>().Sum(x => x.Qim);
					totalQmi.Text = summ.ToString("0.#####");
					totalQmi.Foreground = summ > 1 ? Brushes.Red : Brushes.Black;

					gridValues.Children.Add(totalQmi);
				}
			}
		}

		/// <summary>
		/// Copies the fields that OK later compares and writes back. Road distributions use their
		/// own set of fields; other distributions also get the owning group. Values are set
		/// directly, without memento.
		/// </summary>
		private CPeopleZoneDistributionBuffer createBufferObject(IPeopleZoneDistribution peopleZoneDistribution)
		{
			CPeopleZoneDistributionBuffer buffer;
			if (peopleZoneDistribution is IRoadDistribution)
			{
				buffer = new CRoadDistributionBuffer();
				CopyValues(peopleZoneDistribution, buffer, false, "LinkedZone", "Qim", "TrafficSpeed", "CountPerDay");
			}
			else
			{
				buffer = new CPeopleZoneDistributionBuffer();
				CopyValues(peopleZoneDistribution, buffer, false, "LinkedZone", "Qim", "HoursInDay", "DaysInYear", "HoursInYear");
				buffer.PeopleGroup = peopleZoneDistribution.getObjectCast<IPeopleGroup>();
			}
			return buffer;
		}

		/// <summary>
		/// Inserting the placeholder into _zones keeps later index lookups (editor rows, the
		/// remainder box FindIndex) aligned with grid rows.
		/// </summary>
		private void createCorrectionRow(int ind)
		{
			var cmqo = new CMyQimObject();
			_zones.Insert(ind, cmqo);

			var rd = new RowDefinition();
			rd.SetValue(HeightProperty, double.NaN);
			gridValues.RowDefinitions.Add(rd);

			var label = new Label();
			label.SetValue(Grid.RowProperty, ind + 1);
			label.Content = "   - ост. часть территории";
			gridValues.Children.Add(label);
		}

		/// <summary>
		/// The editor is bound to the buffer's Qim property, not the model's. Its row comes from
		/// the zone's index in _zones, so a zone shared by several groups is edited on one row.
		/// </summary>
		private void createEditor(IPeopleZoneDistribution zd, int ip)
		{
			UserControl editor;
			if (zd is IRoadDistribution)
			{
				var roadProbabilityPropertyEditor = new RoadProbabilityPropertyEditor();
				roadProbabilityPropertyEditor.propName.Visibility = Visibility.Collapsed;
				roadProbabilityPropertyEditor.LinkedProperty = _buffers[zd].getProperty("Qim");
				editor = roadProbabilityPropertyEditor;
			}
			else
			{
				var pIndustryValuePropertyEditor = new PIndustryValuePropertyEditor();
				pIndustryValuePropertyEditor.propName.Visibility = Visibility.Collapsed;
				pIndustryValuePropertyEditor.LinkedProperty = _buffers[zd].getProperty("Qim");
				editor = pIndustryValuePropertyEditor;
			}

			editor.SetValue(Grid.ColumnProperty, ip + 1);
			editor.SetValue(Grid.RowProperty, _zones.IndexOf(zd.LinkedZone) + 1);
			editor.SetValue(MarginProperty, new Thickness(10, 0, 10, 0));
			gridValues.Children.Add(editor);
		}

		/// <summary>
		/// Only the first PIndustryValuePropertyEditor bound to this property gets its text
		/// refreshed; road editors are not touched here.
		/// </summary>
		private void OnQimChanged(IPeopleZoneDistribution zd)
		{
			var sender = _buffers[zd].getProperty("Qim");

			//обновление всех PIndustryValuePropertyEditor существующих на гриде
			foreach(var child in gridValues.Children)
				if (child is PIndustryValuePropertyEditor child1 && child1.LinkedProperty == sender)
				{
					child1.txtValue.Text = sender.ToFormattedString();
					break;
				}

			//получим вероятность из ввода текущего значения дочерних Qim
			var pd = zd.getParent() is IPeopleZoneDistribution pzd ? pzd : zd;
			var textBoxOtherSum = _buffers[pd].MyQimTextBox;
			if (textBoxOtherSum != null)
			{
				// Sums use buffered values, so the boxes show unsaved edits.
				var childSum = pd.getChildsCast<IPeopleZoneDistribution>().Sum(x => _buffers[x].Qim);
				var otherProbability = _buffers[pd].Qim - childSum;

				textBoxOtherSum.Text = otherProbability.ToString("0.#####");

				textBoxOtherSum.Foreground = otherProbability < 0 ? Brushes.Red : Brushes.Black;
			}

			if (pd.getObject<IPeopleGroup>() is IPeopleGroup)
			{
				var textBoxTotalSum = _textBoxesSum[pd.getObject<IPeopleGroup>()];
				// The group total sums only top-level distributions, and it turns red above 1.
				var totalSum = pd.getObject<IPeopleGroup>().getChildsCast<IPeopleZoneDistribution>().Sum(x => _buffers[x].Qim);
				textBoxTotalSum.Text = totalSum.ToString("0.#####");
				textBoxTotalSum.Foreground = totalSum > 1 ? Brushes.Red : Brushes.Black;
			}
		}

		/// <summary>
		/// Checks each group in order and stops at the first failure after showing a message.
		/// Nested checks run first, then the group sum must not exceed 1 and must not be exactly 0.
		/// </summary>
		private bool CheckDistributionValues(List<IPeopleGroup> peopleGroups)
		{
			//сначала проверим сумму зон
			foreach (var peopleGroup in peopleGroups)
			{
				double sum = 0;
				foreach (var peopleZoneDistribution in peopleGroup.getChildsCast<IPeopleZoneDistribution>())
				{
					if (!checkChildren(peopleZoneDistribution, peopleGroup))
						return false;

					sum += _buffers[peopleZoneDistribution].Qim;
				}

				if (sum > 1)
				{
					//ошибка, превышена сумма группы
					var msg = string.Format(Properties.Resources.PeoplePresentProbabilityError, peopleGroup.getName());
					MessageBox.Show(msg, "Проверка модели", MessageBoxButton.OK, MessageBoxImage.Warning);
					return false;
				}

				if (sum.Equals(0))
				{
					//ошибка, нулевая вероятность группы
					var msg = string.Format(Properties.Resources.PeoplePresentProbabilityIsZeroError, peopleGroup.getName());
					MessageBox.Show(msg, "Проверка модели", MessageBoxButton.OK, MessageBoxImage.Warning);
					return false;
				}
			}
			return true;
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// The dialog stays open while validation fails. If the first group has no model, it closes
		/// without writing.
		/// </summary>
		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			if (CheckDistributionValues(_peoplegroups))
			{
				var first = _peoplegroups.FirstOrDefault();
				if (first?.Model is IModel model)
				{
					var allEqual = true;

					// The scan stops at the first buffer that differs; when none differs, no
					// transaction is opened.
					foreach (var bufferPeopleDistribution in _buffers)
					{
						if (bufferPeopleDistribution.Key is IRoadDistribution)
							allEqual = IsEqualValues(bufferPeopleDistribution.Value, bufferPeopleDistribution.Key, "Qim", "TrafficSpeed", "CountPerDay");
						else allEqual = IsEqualValues(bufferPeopleDistribution.Value, bufferPeopleDistribution.Key, "Qim", "HoursInDay", "DaysInYear", "HoursInYear");

						if (!allEqual)
							break;
					}

					if (!allEqual)
					{
						// Every buffer is written back in one transaction, going through the
						// text-parsing memento path.
						using (CStartTransactionModel.Transaction(model))
						{
							foreach (var bufferPeopleDistribution in _buffers)
							{
								if (bufferPeopleDistribution.Key is IRoadDistribution)
									CopyValues(bufferPeopleDistribution.Value, bufferPeopleDistribution.Key, true, "Qim", "TrafficSpeed", "CountPerDay");
								else CopyValues(bufferPeopleDistribution.Value, bufferPeopleDistribution.Key, true, "Qim", "HoursInDay", "DaysInYear", "HoursInYear");
							}
						}
					}
				}

				Close();
			}
		}

		/// <summary>
		/// Compares the boxed values with Equals called on the target's value.
		/// </summary>
		private bool IsEqualValues(IObject ObjFrom, IObject ObjTo, params string[] names)
		{
			foreach (var name in names)
			{
				if(!ObjTo.getProperty(name).getValueAsObject().Equals(ObjFrom.getProperty(name).getValueAsObject()))
					return false;
			}
			return true;
		}

		/// <summary>
		/// With memento set, the target parses the source's text form through
		/// parseWithCheckSetMemento; otherwise the raw value is set directly.
		/// </summary>
		private void CopyValues(IObject ObjFrom, IObject ObjTo, bool memento, params string[] names)
		{
			foreach (var name in names)
			{
				if (memento)
					ObjTo.getProperty(name).parseWithCheckSetMemento(ObjFrom.getProperty(name).ToString());
				else
					ObjTo.getProperty(name).setValue(ObjFrom.getProperty(name).getValueAsObject());
			}
		}

		/// <summary>
		/// Depth-first check: a child's own subtree is checked before the child's Qim is added to
		/// the sum. If the children's sum exceeds the parent's buffered Qim, the check fails.
		/// </summary>
		private bool checkChildren(IPeopleZoneDistribution peopleZoneDistribution, IPeopleGroup group)
		{
			//для дочерних зон необходимо проверить превышение зоны родителя, для сообщения пользователю
			//максимальное значение зоны родителя должно быть больше или равно сумме, для дочерних, чтобы можно было завершить операцию
			double sum = 0;
			foreach (var childPeopleZoneDistribution in peopleZoneDistribution.getChildsCast<IPeopleZoneDistribution>())
			{
				// A failing nested check stops this level too.
				if (!checkChildren(childPeopleZoneDistribution, group))
					return false;

				sum += _buffers[childPeopleZoneDistribution].Qim;
			}

			if (sum > _buffers[peopleZoneDistribution].Qim)
			{
				// Above 1 the parent cannot be raised to match, so only a warning is shown.
				if (sum > 1)
				{
					var msg = string.Format(Properties.Resources.PeoplePresentChildProbabilityError, peopleZoneDistribution.getName() ?? "");
					MessageBox.Show(msg, "Проверка модели. " + group.getName(), MessageBoxButton.OK, MessageBoxImage.Warning);
					return false;
				}
				var msg2 = string.Format(Properties.Resources.PeoplePresentChildProbabilityError, peopleZoneDistribution.getName());
					msg2 += "\n"+ Properties.Resources.PeoplePresentChildProbabilityQuestion;
				// Example: parent 0.3 with children 0.2 + 0.2 = 0.4 asks the user; Yes sets the
				// parent buffer to 0.4. Either way it returns false, so OK must be pressed again.
				if (MessageBox.Show(msg2, "Проверка модели. " + group.getName(), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
					_buffers[peopleZoneDistribution].Qim = sum;
				return false;
			}
			return true;
		}

		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Escape is marked handled and routed through the Cancel button's click.
			if (e.Key == Key.Escape)
			{
				e.Handled = true;
				btnCancel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
			}
		}
	}
}

/*
 * Hosts a grid form in a WPF widget, relays the grid's value, selection and copy events to the
 * host, and builds clipboard and drag-drop data when the grid copies. The constructor makes a
 * child Unity container, gives it its own copy of the shared parameters and resolves the form into
 * _control. On the first Loaded, AxProperty monikers are added as parameters and the grid events
 * listed in AxEventList are subscribed. When the enclosing presenter unloads, the subscriptions
 * are dropped, the form is closed and Loaded is re-armed so Control_Reloaded can subscribe again.
 * Subclasses change only which form type CreateForm resolves and DestroyForm closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Globalization;
using System.Collections.ObjectModel;

using Unity;
using Unity.Lifetime;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;

using AspenTech.AspenCxs.CxsViewModel;
using AspenTech.AspenHysys.EOGridForms;
using AspenTech.AspenHysys.Infrastructure;
using AspenTech.AspenHysys.Infrastructure.Events;

using Odf2Xaml.Matrix2;

namespace Odf2Xaml
{
	/// <summary>
	/// Base widget for the plain variable form; the subclasses below reuse all event and copy
	/// handling.
	/// </summary>
	public class EOWPFGridWidget : OdfWidget
	{
		/// <summary>
		/// Subscription tokens kept so _form_Unloaded can unsubscribe; null means no live
		/// subscription.
		/// </summary>
		SubscriptionToken valueChangedToken = null;
		SubscriptionToken selectionChangedToken = null;
		SubscriptionToken copyToken = null;
		/// <summary>
		/// Child of the Hysys container, so the form and its event aggregator resolve within this
		/// widget's scope.
		/// </summary>
		protected IUnityContainer formContainer = null;
		/// <summary>
		/// Cached nearest visual ancestor that implements IHysysViewablePresenter; its Unloaded
		/// event drives teardown.
		/// </summary>
		FrameworkElement _formElement = null;

		public EOWPFGridWidget()
		{
			AxPropertyList = new Collection<AxProperty>();
			AxEventList = new Collection<AxEvent>();

			this.Loaded += new RoutedEventHandler(Control_Loaded);

			IUnityContainer parentContainer = Hysys.GetContainer();
            formContainer = parentContainer.CreateChildContainer();
			// Registering with a container-controlled lifetime in the child gives this widget its
			// own CxvSharedParameters singleton, distinct from the parent's.
			formContainer.RegisterType<CxvSharedParameters>(new ContainerControlledLifetimeManager());
			CxvSharedParameters parentParams = parentContainer.Resolve<CxvSharedParameters>();
			CxvSharedParameters formParams = formContainer.Resolve<CxvSharedParameters>();
			// Parameters are copied as new CxvParameter objects, so parameters added later for
			// this form do not reach the parent list.
			foreach (CxvParameter param in parentParams.Parameters)
				formParams.Parameters.Add(new CxvParameter() { Name = param.Name, Value = param.Value });

			// This virtual call runs from the base constructor, so an override executes before the
			// subclass constructor body and may rely only on formContainer.
			CreateForm();
		}

		/// <summary>
		/// The type resolved here must match the cast in DestroyForm.
		/// </summary>
		protected virtual void CreateForm()
		{
			EOVariableForm gridControl = formContainer.Resolve<EOVariableForm>();
			_control = gridControl;
		}

		public Collection<AxProperty> AxPropertyList { get; set; }
		public Collection<AxEvent> AxEventList { get; set; }
		public string CLSID { get; set; }
		public string InitializationText { get; set; }
		public string MenuTitle { get; set; }
		public string UniqueTag { get; set; }
		public string DrawBorder { get; set; }
		public string NoAlterExtent { get; set; }
		public bool DotNetComObject { get; set; }

		protected virtual void Control_Loaded(object sender, RoutedEventArgs e)
		{
			// Loaded can fire repeatedly as the element re-enters the tree; setup runs only once.
			if (_bLoaded) //Control_Loaded has been invoked before
				return;

			CxvSharedParameters formParams = formContainer.Resolve<CxvSharedParameters>();
			// AxPropertyList is empty at construction, so its entries are appended here after the
			// inherited parameters.
			foreach (AxProperty property in AxPropertyList)
				formParams.Parameters.Add(new CxvParameter() { Name = property.Name, Value = property.Moniker });

            WidgetLoaded();

            try
            {
                _bLoaded = true; //True means the widget operation is successfully completed
            }
            catch (System.Exception)
            {
            }

			if (_bLoaded)
				OnLoaded();

			// Detaching keeps later Loaded events from repeating setup; reloads go through
			// Control_Reloaded instead.
			this.Loaded -= new RoutedEventHandler(Control_Loaded);
		}

		/// <summary>
		/// Attached by _form_Unloaded; it resubscribes after the presenter returns, then detaches,
		/// so each unload yields one resubscribe.
		/// </summary>
		protected virtual void Control_Reloaded(object sender, RoutedEventArgs e)
		{
			OnLoaded();
			this.Loaded -= new RoutedEventHandler(Control_Reloaded);
		}

		/// <summary>
		/// Format templates taken from AxEvent.Message: ValueChanged gets {0} variable, {1}
		/// attribute, {2} value; AddSelection gets {0} variable; ClearSelection is formatted with
		/// an empty {0}.
		/// </summary>
		string sValueChangedMessage = string.Empty;
		string sAddSelectionMessage = string.Empty;
		string sClearSelectionMessage = string.Empty;

		protected virtual void OnLoaded()
		{
			// Only ValueChanged and AddSelection subscribe; ClearSelection just stores text for
			// the selection and unload handlers. A repeated name replaces the stored message and
			// token.
			foreach (AxEvent aEvent in AxEventList)
			{
				if (aEvent.Name == "ValueChanged")
				{
					sValueChangedMessage = aEvent.Message;
					IEventAggregator eventAg = formContainer.Resolve<IEventAggregator>();
					valueChangedToken = eventAg.GetEvent<EOGridValueChangedEvent>().Subscribe(OnGridValueChangedEvent);
				}
				else if (aEvent.Name == "AddSelection")
				{
					sAddSelectionMessage = aEvent.Message;
					IEventAggregator eventAg = formContainer.Resolve<IEventAggregator>();
					selectionChangedToken = eventAg.GetEvent<EOGridRowSelectedEvent>().Subscribe(OnEOGridRowSelectedEvent);
				}
				else if (aEvent.Name == "ClearSelection")
				{
					sClearSelectionMessage = aEvent.Message;
				}
			}

			IEventAggregator eventAggregator = formContainer.Resolve<IEventAggregator>();
			// The copy subscription is made whatever AxEventList holds.
			copyToken = eventAggregator.GetEvent<EOGridCopyEvent>().Subscribe(OnEOGridCopyEvent);

			if (_formElement == null)
			{
				_formElement = _control;
				// Walks up from _control's parent, stopping at an IHysysViewablePresenter or at
				// the root, where _formElement becomes null.
				while (_formElement != null)
				{
					DependencyObject parent = VisualTreeHelper.GetParent(_formElement);
					_formElement = parent as FrameworkElement;
					if (_formElement is IHysysViewablePresenter) break;
				}
			}
			// With no presenter ancestor there is no unload hook, so the subscriptions stay in
			// place.
			if (_formElement != null)
			{
				_formElement.Unloaded += new RoutedEventHandler(_form_Unloaded);
			}
		}

		void _form_Unloaded(object sender, RoutedEventArgs e)
		{
			if (valueChangedToken != null)
			{
				IEventAggregator eventAggregator = formContainer.Resolve<IEventAggregator>();
				eventAggregator.GetEvent<EOGridValueChangedEvent>().Unsubscribe(valueChangedToken);
				valueChangedToken = null;
			}
			if (selectionChangedToken != null)
			{
				// The clear message goes out before unsubscribing so the host drops the grid's
				// selection when the form leaves.
				if (!string.IsNullOrEmpty(sClearSelectionMessage))
				{
					string str = string.Format(CultureInfo.InvariantCulture, sClearSelectionMessage, "");
					_fieldmgr.SendMessage(str);
				}

				IEventAggregator eventAggregator = formContainer.Resolve<IEventAggregator>();
				eventAggregator.GetEvent<EOGridRowSelectedEvent>().Unsubscribe(selectionChangedToken);
				selectionChangedToken = null;
			}
			if (copyToken != null)
			{
				IEventAggregator eventAggregator = formContainer.Resolve<IEventAggregator>();
				eventAggregator.GetEvent<EOGridCopyEvent>().Unsubscribe(copyToken);
				copyToken = null;
			}

			_formElement.Unloaded -= new RoutedEventHandler(_form_Unloaded);
			DestroyForm();
			// Re-arms Loaded so the widget resubscribes if it is shown again.
			Loaded += new RoutedEventHandler(Control_Reloaded);
		}

		protected virtual void DestroyForm()
		{
			(_control as EOVariableForm).OnClosed();
		}

		void OnGridValueChangedEvent(EOGridValueChangedEventArgs arg)
		{
			// A null value is replaced by HysysAppConstants.FEMPTY, so {2} is never blank.
			string str = string.Format(CultureInfo.InvariantCulture, sValueChangedMessage, arg.Variable, arg.Attribute, (arg.Value.HasValue) ? arg.Value : HysysAppConstants.FEMPTY);
			_fieldmgr.SendMessage(str);
		}

		void OnEOGridRowSelectedEvent(EOGridRowSelectedEventArgs arg)
		{
			// Null Variables means the selection was cleared; otherwise the clear message is sent
			// as stored, unformatted, then one AddSelection message per variable, e.g. [A, B]
			// sends clear, add A, add B.
			if (arg.Variables == null)
			{
				if (!string.IsNullOrEmpty(sClearSelectionMessage))
				{
					string str = string.Format(CultureInfo.InvariantCulture, sClearSelectionMessage, "");
					_fieldmgr.SendMessage(str);
				}
			}
			else
			{
				if (!string.IsNullOrEmpty(sClearSelectionMessage))
				{
					_fieldmgr.SendMessage(sClearSelectionMessage);
				}

				foreach (string var in arg.Variables)
				{
					string str = string.Format(CultureInfo.InvariantCulture, sAddSelectionMessage, var);
					_fieldmgr.SendMessage(str);
				}
			}
		}

		void OnEOGridCopyEvent(EOGridCopyEventArgs arg)
		{
			// The aggregator is shared within the container, so copies raised by other grids are
			// ignored.
			if (arg.Sender != _control)
			{
				return;
			}

			// Columns are rebased to MinimumColumn; with minimum 2, key 5 becomes column 3.
			int nMinimumColumn = 0;
			if (arg.MinimumColumn != null)
				nMinimumColumn = arg.MinimumColumn.Value;

			bool addVariableColumns = false;

			// The nullable cast makes FirstOrDefault yield null when nothing matches, so the
			// pattern fails and 999 marks the absence of a Value column.
			int nValueColumn = (from c in arg.Columns
								where c.Value.Key == "Value"
								select (KeyValuePair<int, EOGridCopyColumn>?)c).FirstOrDefault() is KeyValuePair<int, EOGridCopyColumn> v && v.Value != null ? v.Key : 999;

			// With no Value column but a Variable column present, every non-header cell becomes a
			// value item.
			if (nValueColumn == 999)
			{
				if ((from c in arg.Columns.Values
					 where c.Key == "Variable"
					 select c).FirstOrDefault() != null)
				{
					addVariableColumns = true;
				}
			}

			// EOGrid keeps every row in order, so nRow equals the row's position in lstVarMonikers
			// and lstDisplayUnits.
			if (arg.GridType == GridType.EOGrid)
			{
				List<string> lstVarMonikers = new List<string>();
				List<string> lstDisplayUnits = new List<string>();
				List<EOWPFGridCopyItem> copyList = new List<EOWPFGridCopyItem>();

				int nRow = 0;
				foreach (EOGridCopyRow gridRow in arg.Variables)
				{
					bool isHeaderVar = false;
					if (gridRow.Variable == "Header")
					{
						lstVarMonikers.Add("");
						isHeaderVar = true;
					}
					else
						lstVarMonikers.Add(string.Format(":ExtraData.340({0})", gridRow.Variable));

					lstDisplayUnits.Add((gridRow.Units == null) ? "" : gridRow.Units);
					foreach (KeyValuePair<int, EOGridCopyCell> item in gridRow.Items)
					{
						double? num = null;
						string text = "";
						// Doubles set Number and current-culture text; bools give text only;
						// strings pass through, possibly null; other types leave text empty.
						if (item.Value.ValueType == typeof(double?) || item.Value.ValueType == typeof(double))
						{
							num = item.Value.Value as double?;
							text = num == null ? "" : num.Value.ToString();
						}
						else if (item.Value.ValueType == typeof(bool?) || item.Value.ValueType == typeof(bool))
						{
							bool? bn = item.Value.Value as bool?;
							text = bn == null ? "" : bn.Value.ToString();
						}
						else if (item.Value.ValueType == typeof(string))
						{
							text = item.Value.Value as string;
						}

						// Header rows never hold value items; other cells do when in the Value
						// column or when addVariableColumns is set.
						copyList.Add(new EOWPFGridCopyItem() { Row = nRow, Column = item.Key - nMinimumColumn, IsValueItem = !isHeaderVar && ((item.Key == nValueColumn) || addVariableColumns), Number = num, Text = text });
					}
					nRow++;
				}

				// The package is kept in ClipboardHelper for later paste and, when a DataObject is
				// supplied, also attached to it with auto-conversion enabled.
				ClipboardHelper.ObjectCopyPackage = AssembleDragDropPackage(lstVarMonikers);
				if (arg.DataObject != null && ClipboardHelper.ObjectCopyPackage != null)
					arg.DataObject.SetData(DataFormats.GetDataFormat("WpfHysysDragDropFormat").Name, ClipboardHelper.ObjectCopyPackage, true);

				AssembleClipBoardPackageEO(lstVarMonikers, lstDisplayUnits, copyList);
				return;
			}
			else if (arg.GridType == GridType.OperatingTable)
			{
				List<string> lstVarMonikers = new List<string>();
				string prefixVar = GetTextData("Name.0", ViewableReqType.TCVVarID) + ".";

				List<string> lstDisplayUnits = new List<string>();
				List<EOWPFGridCopyItem> copyList = new List<EOWPFGridCopyItem>();

				// Rows with a blank variable or blank resolved moniker are skipped without
				// advancing nRow, keeping Row aligned with the list index that
				// PutVariablesOnInternalClipBoard relies on.
				int nRow = 0;
				foreach (EOGridCopyRow gridRow in arg.Variables)
				{
					if (!string.IsNullOrWhiteSpace(gridRow.Variable))
					{
						string varMoniker = null;
						bool isHeaderVar = false;
						if (gridRow.Variable == "Header")
						{
							isHeaderVar = true;
							// The literal "Header" is kept as the moniker, which
							// AssembleDragDropPackage skips.
							varMoniker = gridRow.Variable;
						}
						else
							varMoniker = GetTextData(string.Format("CopyVarLiveLink.0({0})", prefixVar + gridRow.Variable), ViewableReqType.TCVVarID);

						if (!string.IsNullOrWhiteSpace(varMoniker))
						{
							lstVarMonikers.Add(varMoniker);

							lstDisplayUnits.Add((gridRow.Units == null) ? "" : gridRow.Units);
							foreach (KeyValuePair<int, EOGridCopyCell> item in gridRow.Items)
							{
								double? num = null;
								string text = "";
								if (item.Value.ValueType == typeof(double?) || item.Value.ValueType == typeof(double))
								{
									num = item.Value.Value as double?;
									text = num == null ? "" : num.Value.ToString();
								}
								else if (item.Value.ValueType == typeof(bool?) || item.Value.ValueType == typeof(bool))
								{
									bool? bn = item.Value.Value as bool?;
									text = bn == null ? "" : bn.Value.ToString();
								}
								else if (item.Value.ValueType == typeof(string))
								{
									text = item.Value.Value as string;
								}

								copyList.Add(new EOWPFGridCopyItem() { Row = nRow, Column = item.Key - nMinimumColumn, IsValueItem = !isHeaderVar && ((item.Key == nValueColumn) || addVariableColumns), Number = num, Text = text });
							}
							nRow++;
						}
					}
				}

				ClipboardHelper.ObjectCopyPackage = AssembleDragDropPackage(lstVarMonikers);
				if (arg.DataObject != null && ClipboardHelper.ObjectCopyPackage != null)
					arg.DataObject.SetData(DataFormats.GetDataFormat("WpfHysysDragDropFormat").Name, ClipboardHelper.ObjectCopyPackage, true);

				AssembleClipBoardPackageEO(lstVarMonikers, lstDisplayUnits, copyList);
			}
		}

		DragDropPackage AssembleDragDropPackage(List<string> lstVarMonikers)
		{
			DragDropPackage ddp = null;
			// Returns null when there are no monikers or the viewable handle is zero.
			long hViewable = GetViewableHandle();
			if ((lstVarMonikers.Count > 0) && (hViewable != 0))
			{
				ddp = new DragDropPackage(DragDropPackage.DataFormatEnum.WpfHysysDragDropFormat, null);
				ddp.SourceID = ID;
				ddp.SourceHandle = hViewable;
				int columnNum = 0;
				foreach (string varMoniker in lstVarMonikers)
				{
					// columnNum advances only for variables the package accepts; OriginalMonikers
					// records each distinct moniker, including those not added.
					if (varMoniker == "Header")
						continue;
					if (ddp.CanAddVariable(hViewable, varMoniker))
					{
						ddp.AddConnectedVariable(hViewable, varMoniker, columnNum, 0);
						columnNum++;
					}
					if (!ddp.OriginalMonikers.Contains(varMoniker))
					{
						ddp.OriginalMonikers.Add(varMoniker);
					}
				}
			}

			return ddp;
		}

		void AssembleClipBoardPackageEO(List<string> lstVarMonikers, List<string> lstDisplayUnits, List<EOWPFGridCopyItem> copyList)
		{
			// Reset first so any early return or failed attempt leaves the cached OS clipboard
			// text empty.
			OdfWidget._OSClipboardContent = string.Empty;

			if ((lstVarMonikers.Count == 0) || (GetViewableHandle() == 0))
			{
				return;
			}

			int MAXATTEMPTS = 40;
			int iSLEEPTIME = 20;
			// iAttempt runs 1 to 39, so there are at most 39 tries with 20 ms sleeps, about 780
			// ms; exceptions are swallowed and a success breaks before sleeping.
			for (int iAttempt = 1; iAttempt < MAXATTEMPTS; iAttempt++)
			{
				try
				{
					// Clearing on every attempt discards partial content a failed attempt left
					// behind.
					AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.ClearInternalClipBoard();
					PutVariablesOnInternalClipBoard(lstVarMonikers, lstDisplayUnits, copyList);
					AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.UpdateInternalClipBoard();
					AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.PutOSClipBoard();
					OdfWidget._OSClipboardContent = Clipboard.GetText();
					break;
				}
				catch (System.Exception)
				{
				}

				System.Threading.Thread.Sleep(iSLEEPTIME);
			}
		}
   
		void PutVariablesOnInternalClipBoard(List<string> lstVarMonikers, List<string> lstDisplayUnits, List<EOWPFGridCopyItem> copyList)
		{
			long hViewable = GetViewableHandle();

			// Index i is both the row in copyList and the index into lstVarMonikers and
			// lstDisplayUnits, so the three lists must stay aligned.
			for (int i = 0; i < lstVarMonikers.Count; i++)
			{
				double dValue = 0;
				double dDisplayValue = 0;
				int VarType = 0;
				string strDisplayUnits = lstDisplayUnits[i];
				bool tooltipNullValue = true;
				// If the lookup fails, every cell in the row is added as text only.
				bool bVARHasNativeValues = AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.FindVarTypeValueDisplayValue((long)hViewable, lstVarMonikers[i], null, strDisplayUnits, ref VarType, ref dValue, ref dDisplayValue);

				foreach (EOWPFGridCopyItem copyItem in copyList.Where(x => x.Row == i))
				{
					tooltipNullValue = false;
					// A value cell gets the variable's native value, its display text and a live
					// variable link at the same cell.
					if (copyItem.IsValueItem && bVARHasNativeValues)
					{
						AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.CBAddNumber(dValue, VarType.ToString(), strDisplayUnits, copyItem.Column, i);
						AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.CBAddText(copyItem.Text, copyItem.Column, i);
						AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.CBAddVariable(hViewable, lstVarMonikers[i], copyItem.Column, i);
					}
					else if (copyItem.Number != null && bVARHasNativeValues)
					{
						double dColValue = copyItem.Number.Value;
						// Exactly ±1e+35 is passed through without unit conversion and with empty
						// units.
						if ((dColValue == 1e+35) || (dColValue == -1e+35))
						{
							AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.CBAddNumber(dColValue, VarType.ToString(), "", copyItem.Column, i);
							AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.CBAddText(copyItem.Text, copyItem.Column, i);
						}
						else
						{
							// Other numbers are converted from display units back to the
							// variable's native basis before being added.
							AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.ConvertFromDisplayValue(VarType, strDisplayUnits, ref dColValue);
							AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.CBAddNumber(dColValue, VarType.ToString(), strDisplayUnits, copyItem.Column, i);
							AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.CBAddText(copyItem.Text, copyItem.Column, i);
						}
					}
					else
					{
						AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.CBAddText(copyItem.Text, copyItem.Column, i);
					}
				}
				// A row with no copy items gets the variable's value, text and link in column 0 if
				// a second lookup succeeds.
				if (tooltipNullValue && bVARHasNativeValues && AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.FindVarTypeValueDisplayValue((long)hViewable, lstVarMonikers[i], null, strDisplayUnits, ref VarType, ref dValue, ref dDisplayValue))
				{
					AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.CBAddNumber(dValue, VarType.ToString(), strDisplayUnits, 0, i);
					AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.CBAddText(dValue.ToString(), 0, i);
					AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.CBAddVariable(hViewable, lstVarMonikers[i], 0, i);
				}
			}
		}

		/// <summary>
		/// Intentionally empty; the hosted form refreshes itself.
		/// </summary>
		public override void UpdateView()
		{
		}
	}

	/// <summary>
	/// Same widget hosting EOEmbedVariableGrid instead of EOVariableForm.
	/// </summary>
	public class EOWPFEmbedGridWidget : EOWPFGridWidget
	{
		public EOWPFEmbedGridWidget()
			: base()
		{
		}

		protected override void CreateForm()
		{
			EOEmbedVariableGrid gridControl = formContainer.Resolve<EOEmbedVariableGrid>();
			_control = gridControl;
		}

		protected override void DestroyForm()
		{
			(_control as EOEmbedVariableGrid).OnClosed();
		}
	}

 
	/// <summary>
	/// Same widget hosting EOSensitiveForm.
	/// </summary>
	public class EOSensGridWidget : EOWPFGridWidget
	{
		public EOSensGridWidget()
			: base()
		{
		}

		protected override void CreateForm()
		{
			EOSensitiveForm gridControl = formContainer.Resolve<EOSensitiveForm>();
			_control = gridControl;
		}

		protected override void DestroyForm()
		{
			(_control as EOSensitiveForm).OnClosed();
		}
	}

	/// <summary>
	/// One copied cell; Row indexes the moniker list and Column is already rebased to
	/// MinimumColumn.
	/// </summary>
	public class EOWPFGridCopyItem
	{
		public EOWPFGridCopyItem()
		{
		}

		public int Row { get; set; }
		public int Column { get; set; }
		public bool IsValueItem { get; set; }
		/// <summary>
		/// Null for non-numeric cells, which sends them down the text-only path.
		/// </summary>
		public double? Number { get; set; }
		public string Text { get; set; }
	}
}

/*
 * A worksheet variant of HMatrix whose content can depend on an engine-side unique tag or on
 * object-inspection entries. LoadData uses _loading as a guard against re-entry and can load the
 * fixed infos first and then load again with the unique tag. UpdateView rebuilds the columns and
 * data document only when the tag string from the field manager differs from the cached
 * _uniquetag, or when the inspect entries report a change. For value cells of a worksheet attach
 * matrix, the context menu is replaced for the duration of the base handler by per-object
 * commands.
 */
namespace Odf2Xaml
{
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Xml;
  using AspenTech.AspenHysys.Infrastructure;

  public class HWorkSheetMatrix : HMatrix
  {
    /// <summary>
    /// Guards against re-entry into LoadData. A pending ToBeReloaded clears it so that a requested
    /// reload can still run.
    /// </summary>
    private bool _loading;

    protected override void LoadData()
    {
      if (_loading && this.ToBeReloaded)
      {
        _loading = false;
      }
      if (!_loading)
      {
        _loading = true;
        // When fixed and dynamic infos are combined and the content holds only the fixed count,
        // the tag is loaded and the base loads once. Otherwise the fixed content is loaded first,
        // and its length becomes CountOfFixInfos when there is neither a tag nor inspect entries.
        if (this.CombineFixAndDynInfos && this._content != null && this._content.Length == this.CountOfFixInfos)
        {
          this._uniquetag = this.LoadUniqueTag();
          base.LoadData();
        }
        else
        {
          if (this._content != null)
          {
            base.LoadData();
            if (this.UniqueTag == null && this.ObjInspectEntries == null)
            {
              if (this.CountOfFixInfos != this._content.Length)
              {
                this.CountOfFixInfos = this._content.Length;
              }
            }
          }
          // Giving UniqueTag a non-null value here makes the following block run a second load
          // using the unique tag.
          if (this.UniqueTag == null && this.ObjInspectEntries == null)
          {
            this.UniqueTag = "";
          }

          if (this.UniqueTag != null)
          {
            // Clearing _loading before the second load lets LoadData calls made during it pass the
            // guard.
            _loading = false;
            this._uniquetag = this.LoadUniqueTag();
            base.LoadData();
          }
        }

        _loading = false;
      }
    }

    public override void UpdateView()
    {
      if (!_bLoaded)
        return;
      // A cell edit that was just made cancels the pending track flag, so this update refreshes.
      // Otherwise a pending track event uses up this one update without refreshing.
      if (_cellmodified)
      {
        _cellmodified = false;
        _trackevent = false;
      }

      if (_trackevent)
      {
        _trackevent = false;
        return;
      }
      
      if (this.UniqueTag != null || this.ObjInspectEntries != null)
      {
        if (Content != null)
        {
          bool doreload = false;
          if (this.UniqueTag != null)
          {
            // A reload is needed when the filtered tag string from the field manager differs from
            // the cached one. Without a tag, the result of refreshing the inspect entries decides.
            doreload = _fieldmgr.GetData(ViewableReqType.EOGridForms_Dyn_Generic_Filtered, this.UniqueTag, null, null, null, null, null, null) != _uniquetag;
            
            if (doreload)
            {
              _uniquetag = LoadUniqueTag();
            }
          }
          else
          {
            doreload = LoadObjInspectEntries(true);
          }

          if (doreload)
          {
            _baseDoc = null;
            _grid.Columns.Clear();

            // Unbind the source in order to load the full data.
            _grid.DataContext = null;

            base.LoadData();
            // Added Resize so the window resizes in order to fit the loaded data
            this.Resize();

            // Rebind the source after the data is fully loaded.
            _grid.DataContext = _baseDoc;

            // Enable data is read after the rebind, once the rebuilt document is bound to the
            // grid.
            RetrieveEnableData();
          }
          else
          {
            base.UpdateView();
          }
        }
        else
        {
          if (Content == null)
          {
            LoadData();
          }
        }
      }
      else
      {
        base.UpdateView();
      }
    }

    /// <summary>
    /// For a value cell (its "a" column is not -1) when the first content info is a
    /// WSAttachMatrixInfo, a temporary menu is built. It holds copies of the parent items, then
    /// Hide, View, Print, Find and Connections (each only when the engine flag is 1.0), then
    /// Delete. The base handler runs with this menu, and the original menu is restored afterwards.
    /// </summary>
    protected override void DoControlContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      ContextMenu parentMenu = this.ContextMenu;
      DataGridCell cell = OdfWidget.FindAncestor<DataGridCell>(e.OriginalSource, _control);

      if (cell != null)
      {
        DataGrid grid = this.GetDataGridFromChild(cell);

        XmlNode col = null;

        if (grid != null)
        {
          grid.CurrentCell = new DataGridCellInfo(cell);
          object obj = grid.CurrentCell.Item;

          col = this.CurrentCellNode(grid);
          if (col != null)
          {
            // The "a" address is "infoindex column row", so the row (index 2) and the column
            // (index 1) are passed to FillIndex to make the object's moniker.
            string tag = col.Attributes["a"].Value;
            var attarr = tag.Split(new char[] { ' ' });
            if (attarr[1] != "-1" && _content[0].GetType() == typeof(WSAttachMatrixInfo))
            {
              string moniker = this.FillIndex(_content[0].Moniker, attarr[2], attarr[1]);

              if (moniker.StartsWith(":"))
              {
                moniker = moniker.Substring(1);
              }

              var cmenu = new ContextMenu();

              if (parentMenu != null)
              {
                // Only separators and menu items are carried over, each rebuilt as a new item with
                // the same command, target, parameter and header. Other item types are dropped.
                foreach (var item in parentMenu.Items)
                {
                  if (item.GetType() == typeof(Separator))
                  {
                    cmenu.Items.Add(new Separator());
                  }
                  else if (item.GetType() == typeof(MenuItem))
                  {
                    var mi = item as MenuItem;
                    cmenu.Items.Add(new MenuItem
                    {
                      Command = mi.Command,
                      CommandTarget = mi.CommandTarget,
                      CommandParameter = mi.CommandParameter,
                      Header = mi.Header
                    });
                  }
                }
              }

              // The object's name is read from the engine interface, and the Hide message carries
              // it.
              string name = Hysys.GetInterface().GetTextValue(moniker + ":Name");

              cmenu.Items.Add(new MenuItem
                {
                  Header = AspenTech.AspenHysys.Localization.Properties.Resources.HideObject,
                  CommandTarget = this,
                  Command = this.ODFMenuCommand,
                  CommandParameter = new ODFMenuItemContext()
                  {
                    Message = "HideObject " + name
                  }
                });

              cmenu.Items.Add(new MenuItem
              {
                Header = AspenTech.AspenHysys.Localization.Properties.Resources.View,
                CommandTarget = this,
                Command = this.ODFMenuCommand,
                CommandParameter = new ODFMenuItemContext()
                {
                  Moniker = moniker,
                  Message = "View"
                }
              });

              cmenu.Items.Add(new MenuItem
              {
                Header = AspenTech.AspenHysys.Localization.Properties.Resources.Print,
                CommandTarget = this,
                Command = this.ODFMenuCommand,
                CommandParameter = new ODFMenuItemContext()
                {
                  Moniker = moniker,
                  Message = "PrintDatasheet"
                }
              });

              // This item is added only when the engine returns exactly 1.0 for the moniker's
              // boolean flag.
              if (Hysys.GetInterface().GetRealValue(moniker + ":Boolean.408") == 1.0)
              {
                cmenu.Items.Add(new MenuItem
                {
                  Header = AspenTech.AspenHysys.Localization.Properties.Resources.FindInPFD,
                  CommandTarget = this,
                  Command = this.ODFMenuCommand,
                  CommandParameter = new ODFMenuItemContext()
                  {
                    Moniker = moniker,
                    Message = "FindObjInPFD"
                  }
                });
              }

              if (Hysys.GetInterface().GetRealValue(moniker + ":Boolean.558") == 1.0)
              {
                cmenu.Items.Add(new MenuItem
                {
                  Header = AspenTech.AspenHysys.Localization.Properties.Resources.Connections,
                  CommandTarget = this,
                  Command = this.ODFMenuCommand,
                  CommandParameter = new ODFMenuItemContext()
                  {
                    Moniker = moniker,
                    Message = "View LogicalConnectionsView"
                  }
                });
              }

              cmenu.Items.Add(new MenuItem
              {
                Header = AspenTech.AspenHysys.Localization.Properties.Resources.Delete,
                CommandTarget = this,
                Command = this.ODFMenuCommand,
                CommandParameter = new ODFMenuItemContext()
                {
                  Moniker = moniker,
                  Message = "Delete"
                }
              });

              this.ContextMenu = cmenu;
            }
          }
        }
      }

      base.DoControlContextMenuOpening(sender, e);
      // Restores the widget's own menu after the base handler has used the temporary one.
      this.ContextMenu = parentMenu;
    }
  }

}

/*
 * Builds a grid of project issues from a DataTable out of ordinary WinForms controls. A disabled
 * ListView supplies the column headers, and a panel laid over it holds one row of bordered cells
 * per table row. Assigning DataSource rebuilds everything: consecutive rows with the same project
 * share one tall project cell, and each row's controls are recorded in Parts. AdjustForScrollbar
 * reads rowsPanel and Parts, so it must run after that; it stretches the grid to the client width
 * and shifts cells when the vertical scroll bar shows. Clicking a row's action button raises
 * ValidationChanged.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Devart.Common.Addin
{
	internal class ProjectIssuesPanel : Panel
	{
    #region variables

    private DataTable _Table = null;
    /// <summary>
    /// Row height in pixels; DataSource sets it to 17 while building the header and to 34 for the
    /// rows.
    /// </summary>
    private int _HeaderHeight = 34;
    /// <summary>
    /// Vertical offset of the rows panel, which leaves the header strip of the list view visible
    /// above the first row.
    /// </summary>
    private int _HeaderInsertX = 17;
    private ImageList _ImageList;

    /// <summary>
    /// Names of the table columns, paired by index with _Sizes; the first three are read from each
    /// row, while whether a button appears depends on a separate Action cell.
    /// </summary>
    private string[] VarNameList = { "Project", "Type", "Description", "Checked", "Button" };
    /// <summary>
    /// Column widths in pixels, summing to 530 for the whole grid; the zero-width fourth entry is
    /// stepped over, so the button lands in the 50-pixel fifth column.
    /// </summary>
    private int[] _Sizes = { 150, 30, 300, 0, 50 };

    /// <summary>
    /// One ArrayList per table row with five slots indexed like _Sizes: project panel, icon panel,
    /// description box, a slot that is never filled, and the button or null.
    /// </summary>
    private ArrayList Parts;

    public ListView headerListView = null;
    public Panel rowsPanel = null;

    private Color _BorderColor = SystemColors.ControlDark;
    private Color _RowColor = SystemColors.Window;
    private Color _CurrentColor = SystemColors.Window;
    private Color _HeaderColor = SystemColors.Window;

    /// <summary>
    /// Extra vertical gap added to top before each project group after the first.
    /// </summary>
    private int _HeaderHeightBonus;
    private EventHandler ValidationChangedEvent;

    #endregion

    #region constructor

    public ProjectIssuesPanel()
    {
      // Image indices follow load order (0 info bubble, 1 warning, 2 critical error), and the Type
      // cell of each row selects among them.
      this._ImageList = new ImageList();
      this._ImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
      this._ImageList.ImageSize = new Size(16, 16);
      this._ImageList.TransparentColor = Color.Magenta;
      
      System.Reflection.Assembly myAssembly = this.GetType().Assembly;
      string name = myAssembly.GetName().Name;
      // Resource names are prefixed with the assembly name, so the bitmaps must be embedded under
      // that prefix.
      System.IO.Stream stream = myAssembly.GetManifestResourceStream(name + ".infoBubble.bmp");
      this._ImageList.Images.Add(Image.FromStream(stream));
      stream = myAssembly.GetManifestResourceStream(name + ".Warning.bmp");
      this._ImageList.Images.Add(Image.FromStream(stream));
      stream = myAssembly.GetManifestResourceStream(name + ".CriticalError.bmp");
      this._ImageList.Images.Add(Image.FromStream(stream));

      this.AutoScroll = true;
      this.AutoScrollMinSize = new Size(0, 1);
      // Only vertical scrolling is enabled; extra width is taken up by AdjustForScrollbar widening
      // cells.
      this.HorizontalScroll.Enabled = false;
      this.VerticalScroll.Enabled = true;
      this.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
      this.Controls.AddRange(new Control[] { this.headerListView });
      
      _RowColor = (this._HeaderColor == _CurrentColor) ? _HeaderColor : _CurrentColor;
      BackColor = _RowColor;
    }

    #endregion

    #region Methods

    /// <summary>
    /// With hasScrool true, delta is the gap between the client width and the grid width, and the
    /// Description header and every wide cell grow by it; if the vertical scroll bar is also
    /// visible, they give back 15 pixels. For example, a client width of 600 and a grid width of
    /// 530 give a delta of 70, so the Description header goes from 330 to 400, or to 385 with the
    /// scroll bar.
    /// </summary>
    public void AdjustForScrollbar(bool hasScrool)
    {
      int scrollBarWidth = 15;
      // A rows panel ending short of the client area grows by one pixel and is pinned at that size
      // as its minimum.
      if (rowsPanel.Bottom < ClientRectangle.Bottom)
      {
        rowsPanel.Height++;
        rowsPanel.MinimumSize = new Size(rowsPanel.Size.Width, rowsPanel.Size.Height);
      }

      this.headerListView.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
      this.rowsPanel.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);

      // delta must be taken before the next lines stretch rowsPanel to the client width, since
      // afterwards the difference would be zero.
      int delta = (hasScrool ? this.ClientSize.Width - rowsPanel.Width : 0);
      if (hasScrool)
      {
        rowsPanel.Width = this.ClientSize.Width;
        headerListView.Width = this.ClientSize.Width;
        // Heights shorter than the client area are raised to one pixel less than the client
        // height.
        rowsPanel.Height = (rowsPanel.Height < this.ClientSize.Height ? this.ClientSize.Height - 1 : rowsPanel.Height);
        headerListView.Height = (headerListView.Height < this.ClientSize.Height ? this.ClientSize.Height - 1 : headerListView.Height);
      }

      bool scrollInVisible = this.VerticalScroll.Visible ? hasScrool : false;

      if (hasScrool)
        this.headerListView.Columns[1].Width += delta;

      if (scrollInVisible)
        this.headerListView.Columns[1].Width -= scrollBarWidth;

      // Each row's button moves right by delta and is anchored right; the border panel around the
      // icon panel, which also hosts the description box, widens with it, and so does the
      // description box.
      foreach (ArrayList list in this.Parts)
      {
        Control button = (Control)list[4];
        if (button is Button)
        {
          if (hasScrool)
            button.Left += delta;

          if (scrollInVisible)
            button.Location = new Point(button.Location.X - scrollBarWidth, button.Location.Y);

          button.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
          button.BackColor = SystemColors.ButtonFace;
          button.ForeColor = SystemColors.ControlText;
        }
        Control iconPanel = (Control)list[1];
        if (iconPanel is Panel && iconPanel.Parent != null)
        {
          if (hasScrool)
            iconPanel.Parent.Width += delta;
          if (scrollInVisible)
            iconPanel.Parent.Size = new Size(iconPanel.Parent.Size.Width - scrollBarWidth,
              iconPanel.Parent.Size.Height);
          iconPanel.Parent.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
          // Each resize of an icon panel resets the Description header width, so header and cells
          // stay aligned once anchoring takes over.
          iconPanel.Resize += new EventHandler(Panel_Resize);
        }
        Control descriptionBox = (Control)list[2];
        if (descriptionBox is RichTextBox)
        {
          if (hasScrool)
            descriptionBox.Width += delta;
          if (scrollInVisible)
            descriptionBox.Size = new Size(descriptionBox.Size.Width - scrollBarWidth, descriptionBox.Size.Height);
          descriptionBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
        }
      }
    }

    void Panel_Resize(object sender, EventArgs e)
    {
      // Header column 1 spans the icon and description cells, so its width follows the resized
      // icon panel plus one pixel.
      this.headerListView.Columns[1].Width = ((Panel)sender).Size.Width + 1;
    }

    /// <summary>
    /// Returns a read-only, borderless text box without scroll bars in the row colour. It fills its
    /// parent unless the caller resets Dock, as the description cell does; only then do point and
    /// size take effect.
    /// </summary>
    private RichTextBox CreateRichTextBox(Point point, Size size, string text)
    {
      RichTextBox richTextBox = new RichTextBox();
      richTextBox.Enabled = true;
      richTextBox.ReadOnly = true;
      richTextBox.BackColor = this._RowColor;
      richTextBox.Multiline = true;
      richTextBox.BorderStyle = BorderStyle.None;
      richTextBox.Dock = DockStyle.Fill;
      richTextBox.Text = text;
      richTextBox.Location = point;
      richTextBox.Size = size;
      richTextBox.ScrollBars = RichTextBoxScrollBars.None;
      return richTextBox;
    }

    /// <summary>
    /// The outer panel is painted in the border colour and the text box fills it inside the
    /// padding, so a padding of 1 shows as a one-pixel border; the panel is returned through pn for
    /// the caller to add.
    /// </summary>
    private RichTextBox AddPanelAndRichTextBox(Point p, Size s, Padding pad, string text, out Panel pn)
    {
      pn = new Panel();
      pn.BackColor = this._BorderColor;
      pn.BorderStyle = System.Windows.Forms.BorderStyle.None;
      pn.Location = p;
      pn.Padding = pad;
      pn.Size = s;

      RichTextBox richTextBox = CreateRichTextBox(new Point(0, 0), pn.ClientSize, text);
      pn.Controls.Add(richTextBox);
      return richTextBox;
    }

    /// <summary>
    /// Recolours to _CurrentColor every stored control of the rows whose project panel is the same
    /// object as the last entry's, which means the last project group. DataSource calls it before
    /// the new row is added, so at a group change it covers the group just finished. Controls with
    /// no children are recoloured directly. A panel wrapping a text box has the text box
    /// recoloured, so the panel keeps its border colour. Other containers, such as the icon panel
    /// holding its picture, are recoloured themselves.
    /// </summary>
    private void CorrectBordersColors(ArrayList partNums)
    {
      for (int i = partNums.Count - 1; i >= 0; i--)
      {
        for (int j = 0; j < ((ArrayList)partNums[i]).Count; j++)
        {
          // Compares references, not values: merged rows share the same panel in slot 0. Null
          // slots are skipped.
          if ((((ArrayList)partNums[i])[0] == ((ArrayList)partNums[partNums.Count - 1])[0]) && (((ArrayList)partNums[i])[j] != null))
            {
              Control control = (Control)((ArrayList)partNums[i])[j];
              if (control.Controls.Count == 0)
                control.BackColor = this._CurrentColor;
              else
                if (control.Controls[0] is RichTextBox)
                  control.Controls[0].BackColor = this._CurrentColor;
                else
                  control.BackColor = this._CurrentColor;
            }
        }
      }
    }

    /// <summary>
    /// Advances k past the Project width, so the second header spans _Sizes[1] plus _Sizes[2], 30 +
    /// 300 = 330 pixels, over the icon and description cells. The view is disabled and cannot
    /// scroll; it serves only as a header strip.
    /// </summary>
    private ListView CreateListView(ref int n, ref int height, ref int k)
    {
      ColumnHeader header1 = new ColumnHeader();
      header1.Width = this._Sizes[k++];
      header1.Text = "Project";
      ColumnHeader header3 = new ColumnHeader();
      header3.Width = this._Sizes[k] + this._Sizes[k+1];
      header3.Text = "Description";
      ListView listView = new ListView();
      listView.BorderStyle = System.Windows.Forms.BorderStyle.None;
      listView.Columns.AddRange(new ColumnHeader[] { header1, header3 });
      listView.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
      listView.Enabled = false;
      listView.Location = new Point(1, 1);
      listView.Scrollable = false;
      listView.TabIndex = 1;
      listView.UseCompatibleStateImageBehavior = false;
      listView.View = System.Windows.Forms.View.Details;
      listView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
      listView.BackColor = _RowColor;
      return listView;
    }

    #endregion

    #region Properties
    /// <summary>
    /// Setting the table discards every control and rebuilds the whole grid.
    /// </summary>
    public DataTable DataSource
    {
      get
      {
        return this._Table;
      }
      set
      {
        this.Controls.Clear();
        this.Parts = new ArrayList();
        this._Table = value;
        // wHeader is the full grid width, 530 with the widths above.
        int wHeader = 0;
        for (int i = 0; i < _Sizes.Length; i++)
          wHeader += _Sizes[i];

        DataRow rowPrev = null;
        int top = -1;
        int left = -1;
        int index = 1;
        int k = 0;
        this._HeaderHeight = 17;
        headerListView = CreateListView(ref left, ref top, ref k);
        this.Controls.Add(headerListView);
        left += _Sizes[k++];
        rowsPanel = new Panel();
        rowsPanel.Enabled = true;
        rowsPanel.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
        rowsPanel.Location = new Point(0, this._HeaderInsertX);
        rowsPanel.Size = new Size(this.ClientSize.Width, this.ClientSize.Height);
        rowsPanel.BorderStyle = System.Windows.Forms.BorderStyle.None;
        rowsPanel.BackColor = _RowColor;
        rowsPanel.TabIndex = 0;
        this.Controls.Add(rowsPanel);
        // Sending the list view back keeps rowsPanel on top of it, so only the strip above y 17
        // shows the headers.
        headerListView.SendToBack();
        // Becomes false once any row of the current group has a nonzero Type; CorrectBordersColors
        // then runs when the group ends.
        bool correctBorderFlag = true;
        ArrayList previousColumns = null;
        this._HeaderHeight = 34;
        top = -1;
        // Each row fills its slots in order (project, icon and picture, description, optional
        // button); k indexes _Sizes and VarNameList, left is the running x and top is the row's y,
        // both starting at -1.
        foreach (DataRow row in _Table.Rows)
        {
          left = -1;
          k = 0;
          ArrayList prevPartNums = previousColumns;
          previousColumns = new ArrayList(new Control[ _Sizes.Length]);
          Panel projectPanel;
          // A new project cell starts on the first row or when the Project value differs from the
          // previous row's. Parts.Count is tested first so rowPrev is not read while still null.
          // Otherwise the previous row's project panel grows by one row height.
          if ((this.Parts.Count == 0) || (!object.Equals(row[VarNameList[k]], rowPrev[VarNameList[k]])))
          {
            if ((this.Parts.Count > 0) && (prevPartNums != null))
              {
                top += _HeaderHeightBonus;
                if (!correctBorderFlag)
                {
                  CorrectBordersColors(this.Parts);
                  correctBorderFlag = true;
                }
              }
            string text = "";
            object projectCell = row[VarNameList[k]];
            // An EnvDTE.Project is shown by its Name and a string as it is; any other value leaves
            // the cell empty.
            EnvDTE.Project project = projectCell as EnvDTE.Project;
            if (project != null)
              text = project.Name;
            else
              if (projectCell is string) text = (projectCell as string);
            // The cell is 151 by 35 while the steps are 150 and 34, so neighbouring cells overlap
            // by one pixel and share a border line.
            RichTextBox richTxtBox = AddPanelAndRichTextBox(new Point(left, top), new Size(_Sizes[k] + 1, this._HeaderHeight + 1), new Padding(1, 1, 1, 1), text, out projectPanel);
            richTxtBox.TabIndex = index++;
            this.rowsPanel.Controls.Add(projectPanel);
          }
          else
          {
            projectPanel = (Panel)prevPartNums[k];
            projectPanel.Height += this._HeaderHeight;
          }
          previousColumns[k] = projectPanel;
          left += _Sizes[k];
          k++;
          Panel borderPanel = new Panel();
          borderPanel.BackColor = _BorderColor;
          borderPanel.BorderStyle = System.Windows.Forms.BorderStyle.None;
          borderPanel.Location = new Point(left, top);
          borderPanel.Padding = new Padding(1);
          // Spans the icon and description columns: 30 + 300 + 1 = 331 pixels wide.
          borderPanel.Size = new Size(_Sizes[k] + _Sizes[k + 1] + 1, _HeaderHeight + 1);
          this.rowsPanel.Controls.Add(borderPanel);
          Panel iconPanel = new Panel();
          iconPanel.Location = new Point(0, 0);
          iconPanel.Size = borderPanel.ClientSize;
          iconPanel.Dock = DockStyle.Fill;
          iconPanel.BorderStyle = System.Windows.Forms.BorderStyle.None;
          iconPanel.BackColor = _RowColor;
          borderPanel.Controls.Add(iconPanel);
          PictureBox picture = new PictureBox();
          picture.Enabled = true;
          picture.Size = new Size(16, 16);
          // Centred in the 30-pixel icon column: (30 - 16) / 2 = 7.
          picture.Location = new Point((_Sizes[k] - picture.Height) / 2, 2);
          // The Type cell must hold an int from 0 to 2; any other type fails the unboxing cast,
          // and other values fall outside the image list.
          int type = (int)row[VarNameList[k]];
          bool useRowColor = (type == 0);
          // Type 0 leaves the flag unchanged; any other type clears it for the rest of the group.
          correctBorderFlag = (!useRowColor) ? useRowColor : correctBorderFlag;
          picture.Image = this._ImageList.Images[type];
          iconPanel.Controls.Add(picture);
          previousColumns[k] = iconPanel;
          left += _Sizes[k];
          k++;
          // Placed to the right of the icon inside the icon panel, at x 30, and 300 pixels wide.
          Point pointRich = new Point(this._Sizes[k - 1], 1);
          Size sizeTextRich = new Size(this._Sizes[k], iconPanel.ClientSize.Height);
          RichTextBox richTextBox = CreateRichTextBox(pointRich, sizeTextRich, (string)row[VarNameList[k]]);
          richTextBox.Dock = DockStyle.None;
          richTextBox.TabIndex = index++;
          iconPanel.Controls.Add(richTextBox);
          previousColumns[k] = richTextBox;
          left += _Sizes[k];
          k++;
          // After three columns left is -1 + 150 + 30 + 300 = 479. k steps over the zero-width
          // slot to the 50-pixel one, so the 40 by 20 button is centred at x 484 and at row y + 7.
          if ((int)row["Action"] != 0)
          {
            k++;
            Button button = new Button();
            button.Enabled = true;
            button.Size = new Size(40, 20);
            button.Location = new Point(left + (_Sizes[k] - button.Width) / 2, top + (this._HeaderHeight - button.Height) / 2);
            button.Text = "Fix";
            button.TabIndex = index++;
            // Tag carries the DataRow, so ValidationChanged handlers can tell which row's button
            // was clicked.
            button.Tag = row;
            button.Click += new EventHandler(Button_Click);
            this.rowsPanel.Controls.Add(button);
            previousColumns[k] = button;
            left += _Sizes[k];
            k++;
          }
          rowPrev = row;
          prevPartNums = previousColumns;
          this.Parts.Add(previousColumns);
          top += _HeaderHeight;
        }
        // The last group is not followed by a project change, so it is recoloured here when
        // needed.
        if (!correctBorderFlag)
        {
          CorrectBordersColors(this.Parts);
          correctBorderFlag = true;
        }
        {
          // top ends at -1 plus 34 per row (three rows give hHeight 102); the header view is 17
          // pixels taller to cover the strip above the rows.
          int hHeight = top + 1;
          headerListView.Height = (hHeight + _HeaderInsertX);
          headerListView.Width = (wHeader);
          rowsPanel.Height = (hHeight);
          rowsPanel.Width = (wHeader);
          this.Size += new System.Drawing.Size(3, 3);
          BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        }
      }
    }

    /// <summary>
    /// Raised by the action buttons in the rows, with the clicked button as sender.
    /// </summary>
    public event EventHandler ValidationChanged
    {
      add { this.ValidationChangedEvent += value; }
      remove { this.ValidationChangedEvent -= value; }
    }

    private void Button_Click(object sender, EventArgs e)
    {
      this.ValidationChangedEvent(sender, e);
    }

    #endregion
  }
}

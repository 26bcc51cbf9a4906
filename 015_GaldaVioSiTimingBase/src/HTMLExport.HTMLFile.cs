/*
 * Assembles one HTML results page and writes it to a stream: a menu of links to other files,
 * stylesheet and script references, a drop-down for picking a table (optionally grouped), detail
 * checkboxes, a search form, and then each table's own markup. Settings held on coordinator decide
 * whether table data is fetched by ajax or embedded inline as a JavaScript array: the ajax
 * settings, a base URL override, an event-not-started message, the export time and the licensee
 * text. Links are collected through AddLink, AddLinks and AddOtherResultsFileLink before Render is
 * called. The protected overrides supply the title, meta tags, skin links, menu links, stylesheets
 * and scripts, and main content to the base class. InternalScript generates a per-table DataTables
 * initialiser that matches the tables rendered in MainContent by table number.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using GaldaVio.Base;
using GaldaVio.Base.SkinLinks;
using GaldaVio.Constants;
using GaldaVio.Data;
using System.Xml.Serialization;
using GaldaVio.SiTimingBase.HTMLExportConfig;

namespace GaldaVio.SiTimingBase {
  /// <summary>A class which creates and exports HTML files</summary>
  public partial class HTMLExport {

    private abstract partial class HTMLFile : HTMLFileBaseWithOnlineResultsMetaTags, IHTMLFile {

      /// <summary>
      /// Only links whose Export flag is set are kept; others are dropped here, so every route into
      /// the menu goes through this filter.
      /// </summary>
      public void AddLink(HTMLExportLinkTo link) {
        if (link.Export) links.Add(link);
      }
      /// <summary>
      /// Builds a link from the other file's bare filename and passes it through AddLink, so the
      /// Export check also applies to links made this way.
      /// </summary>
      public void AddOtherResultsFileLink(IHTMLFile otherFile, string titleForMenu) {
        AddLink(CreateLink(titleForMenu, otherFile.FilenameNoPath));
      }
      /// <summary>
      /// A null array is ignored. The parameter shadows the links field, but AddLink still adds
      /// each element to the field.
      /// </summary>
      public void AddLinks(HTMLExportLinkTo[] links) {
        if (links != null)
          foreach (var link in links)
            AddLink(link);
      }

      /// <summary>
      /// Write-only; a derived class sets it to order the table drop-down. When it is left null,
      /// the menu keeps the order in which tables were added.
      /// </summary>
      protected Comparison<HTMLFileTable> CompareTableForMenu { set { compareTableForMenu = value; } }
      /// <summary>
      /// This word is reused in the "Choose ...", "Show all ..." and "Please choose which ..."
      /// texts, so an override changes all three.
      /// </summary>
      protected virtual string MenuTitle { get { return "Results"; } }
      /// <summary>
      /// By default the prompt block appears only when there is at least one table.
      /// </summary>
      protected virtual bool ShowNothingSelected { get { return tables.Count > 0; } }
      public string FilenameNoPath { get { return filenameNoPath; } }
      public string ContentType { get { return "text/html"; } }
      /// <summary>
      /// Passes another Render overload as a delegate to the base helper, which writes the
      /// generated text into the given stream.
      /// </summary>
      public void Render(Stream stream) {
        RenderTextToStream(stream, Render);
      }

      protected override HtmlPageTitle GetTitle() {
        return title;
      }

      /// <summary>
      /// Library stylesheets come first and the skin stylesheet last, so equal-specificity skin
      /// rules win. jQuery is referenced before DataTables and jQuery UI, which extend it. The
      /// inline script comes last and calls helpers it does not define, such as showRowSelected and
      /// sessionStorageRowSelected.
      /// </summary>
      protected override void CssAndJavascript(HTML5 html, bool addWhiteSpace) {
        string baseUrl = "https://www.results-host.example/sitiming/skins/v4/";
        // The override replaces the whole base and must end with a slash, because file names are
        // appended directly; for example, "/skins/" gives "/skins/standard.css?ver=1".
        if (coordinator.baseUrlOverride != null)
          baseUrl = coordinator.baseUrlOverride;

        AddCss(html, baseUrl + "jquery/datatables.css");
        AddCss(html, baseUrl + "standard.css?ver=1");
        AddCss(html, baseUrl + "flags.css");
        // The skin stylesheet path is used as given and is not prefixed with the base URL.
        if (!string.IsNullOrEmpty(skinCSSFile))
          AddCss(html, skinCSSFile);

        AddJavascript(html, baseUrl + "jquery/jquery.js");
        AddJavascript(html, baseUrl + "jquery/datatables.js");
        AddJavascript(html, baseUrl + "jquery/jquery-ui.js");
        AddJavascript(html, baseUrl + "results.js?ver=3");

        html.AddElement(
          "script",
          InternalScript(addWhiteSpace),
          new HTML5.Attribute("type", "text/javascript")
        );
      }
      protected override Dictionary<OnlineResultsMetaTag, string> GetMetaTags() {
        return metaTags;
      }
      protected override SkinLink[] GetSkinLinks() {
        // Returns an empty array rather than null, so the base class gets a usable array even when
        // no skin links were set.
        if (skinLinks != null)
          return skinLinks;
        return new SkinLink[0];
      }
      protected override IHtmlLinkTo[] GetMenuLinks() {
        // Returns a copy, so later AddLink calls do not change an array already handed out.
        return links.ToArray();
      }
      protected override void MainContent(HTML5 html) {
        // In ajax mode the empty table_temp div is the target that the generated loadTableFromFile
        // fills with jQuery's load.
        if (coordinator.ajax != null) {
          html.AddElement(
            "div",
            new HTML5.Attribute("id", "table_temp")
          );
          // The refresh notice puts the number of seconds in a span with the id refresh_time.
          if (coordinator.ajax.AutoRefreshSeconds != null) {
            using (html.OpenElement(
              "div",
              new HTML5.Attribute("id", "refresh_block"),
              new HTML5.Attribute("class", "content-message")
            )) {
              using (html.OpenElement("p")) {
                html.AddValue("These results will refresh in approximately ");
                html.AddElement(
                  "span",
                  coordinator.ajax.AutoRefreshSeconds.Value.ToString(),
                  new HTML5.Attribute("id", "refresh_time")
                );
                html.AddValue(" seconds");
              }
            }
          }
        }

        if (ShowNothingSelected) {
          using (html.OpenElement(
            "div",
            new HTML5.Attribute("id", "nothing-selected")
          )) {
            // The event-not-started text replaces the prompt only when gotAnyRows is false, a
            // message is set, and auto-refresh is off. Otherwise the prompt is shown; with
            // MenuTitle "Results" it reads: Please choose which "Results" you wish to see, or
            // perform a search...
            if (!gotAnyRows && !string.IsNullOrEmpty(coordinator.eventNotStartedMessage) &&
                (coordinator.ajax == null || coordinator.ajax.AutoRefreshSeconds == null)) {
              html.AddAttribute("class", "information-message");
              html.AddElement(
                "p",
                coordinator.eventNotStartedMessage
              );
            } else {
              html.AddAttribute("class", "select-message");
              StringBuilder sb = new StringBuilder();
              sb.Append("Please choose which \"");
              sb.Append(MenuTitle);
              sb.Append("\" you wish to see, or perform a search...");
              html.AddElement(
                "p",
                sb.ToString()
              );
            }
          }
        }

        // The table selector and the detail checkboxes are emitted only when there is at least one
        // table.
        if (tables.Count > 0) {
          using (html.OpenElement(
            "div",
            new HTML5.Attribute("id", "table-filter")
          )) {
            using (html.OpenElement(
              "div",
              new HTML5.Attribute("class", "ff-table")
            )) {
              using (html.OpenElement(
                "div",
                new HTML5.Attribute("class", "ff-row")
              )) {
                using (html.OpenElement(
                  "div",
                  new HTML5.Attribute("class", "ff-label")
                )) {
                  html.AddElement(
                    "label",
                    "Choose " + MenuTitle,
                    new HTML5.Attribute("for", "table-menu"),
                    new HTML5.Attribute("class", "select-results")
                  );
                }
                using (html.OpenElement(
                  "div",
                  new HTML5.Attribute("class", "ff-input")
                )) {
                  using (html.OpenElement(
                    "div",
                    new HTML5.Attribute("class", "sf-field")
                  )) {
                    using (html.OpenElement(
                      "select",
                      new HTML5.Attribute("id", "table-menu"),
                      new HTML5.Attribute("class", "form-field"),
                      new HTML5.Attribute("onchange", "changeTable(this.value);")
                    )) {
                      html.AddAttribute("class", "form-field-noresize");
                      // An empty first option is the default, so picking any real table changes
                      // the value and fires changeTable.
                      html.AddElement("option");
                      // Sorting a copy leaves the tables list in insertion order for the table
                      // rendering and the script generation further down.
                      HTMLFileTable[] tableArray = tables.ToArray();
                      if (compareTableForMenu != null)
                        Array.Sort<HTMLFileTable>(tableArray, compareTableForMenu);
                      // Consecutive tables with the same MenuGroup share one optgroup; a change of
                      // group closes the previous one and opens a new one unless the new group is
                      // null. For groups A, A, null, B this gives optgroup A with two options, one
                      // ungrouped option, then optgroup B. Suppressed tables are skipped and do
                      // not affect lastGroup.
                      string lastGroup = null;
                      foreach (var table in tableArray) {
                        if (!table.Suppress) {
                          if (table.Title.MenuGroup != lastGroup) {
                            // The optgroup is opened outside a using block, so it has to be closed
                            // by hand here and after the loop.
                            if (lastGroup != null)
                              html.CloseElement();
                            if (table.Title.MenuGroup != null)
                              html.OpenElement(
                                "optgroup",
                                new HTML5.Attribute("label", table.Title.MenuGroup)
                              );
                            lastGroup = table.Title.MenuGroup;
                          }
                          // The option value is the table number, which changeTable receives and
                          // which matches the numbers used in the generated script.
                          html.AddElement(
                            "option",
                            table.Title.Title,
                            new HTML5.Attribute("value", table.TableNumber.ToString())
                          );
                        }
                      }
                      // Closes the optgroup still open after the last visible table, if any.
                      if (lastGroup != null)
                        html.CloseElement();
                    }
                  }
                  // The "Show all" button is omitted while auto-refresh is active.
                  if (coordinator.ajax == null || coordinator.ajax.AutoRefreshSeconds == null) {
                    using (html.OpenElement(
                      "div",
                      new HTML5.Attribute("id", "all-table-option"),
                      new HTML5.Attribute("class", "ff-button")
                    )) {
                      html.AddElement(
                        "button",
                        "Show all " + MenuTitle,
                        new HTML5.Attribute("onclick", "showAllTables()"),
                        new HTML5.Attribute("class", "button-long button-search")
                      );
                    }
                  }
                }
                using (html.OpenElement(
                  "div",
                  new HTML5.Attribute("class", "loader-container")
                )) {
                  html.AddElement(
                    "div",
                    new HTML5.Attribute("id", "loader-table"),
                    new HTML5.Attribute("class", "loader")
                  );
                }
              }
            }

            // Each details set gets a checkbox with the id showdetail{i}, where i is the set's
            // index in detailsSets.
            for (int i = 0; i < detailsSets.Count; i++) {
              List<string> classes = new List<string>();
              classes.Add("ff-row");
              classes.Add("detail-selector-row");
              using (html.OpenElement(
                "div",
                new HTML5.Attribute("class", string.Join(" ", classes.ToArray()))
              )) {
                using (html.OpenElement(
                  "div",
                  new HTML5.Attribute("class", "ff-label")
                )) {
                  html.AddElement(
                    "label",
                    "Display " + detailsSets[i].SetName,
                    new HTML5.Attribute("for", "showdetail" + i.ToString())
                  );
                }
                using (html.OpenElement(
                  "div",
                  new HTML5.Attribute("class", "ff-field")
                )) {
                  using (html.OpenElement(
                    "div",
                    new HTML5.Attribute("class", "ff-input")
                  )) {
                    using (html.OpenElement("input")) {
                      var classesList = new List<string>();
                      classesList.Add("form-checkbox");
                      classesList.Add("detail-selector");
                      if (detailsSets[i].DefaultUnchecked)
                        classesList.Add("detail-selector-default-unchecked");
                      // SubSetOf is resolved by name to the index of the first set with that name.
                      // For sets ["Splits", "Split details"], where the second has SubSetOf
                      // "Splits", the second checkbox gets the class detail-subset-of0; if no name
                      // matches, no class is added.
                      if (!string.IsNullOrEmpty(detailsSets[i].SubSetOf))
                        for (int j = 0; j < detailsSets.Count; j++)
                          if (detailsSets[j].SetName == detailsSets[i].SubSetOf) {
                            classesList.Add("detail-subset-of" + j.ToString());
                            break;
                          }
                      html.AddAttribute("type", "checkbox");
                      html.AddAttribute("class", string.Join(" ", classesList.ToArray()));
                      html.AddAttribute("id", "showdetail" + i.ToString());
                      html.AddAttribute("onclick", "showHideDetail()");
                    }
                  }
                }
              }
            }
          }
        }

        // The search form is emitted only when at least one search type is registered.
        if (searchTypes.Count > 0) {
          using (html.OpenElement(
            "div",
            new HTML5.Attribute("id", "search-box")
          )) {
            using (html.OpenElement(
              "div",
              new HTML5.Attribute("class", "ff-table")
            )) {
              using (html.OpenElement(
                "div",
                new HTML5.Attribute("class", "ff-row")
              )) {
                using (html.OpenElement(
                  "div",
                  new HTML5.Attribute("class", "ff-label")
                )) {
                  html.AddElement(
                    "label",
                    "Search",
                    new HTML5.Attribute("for", "search_in")
                  );
                }
                using (html.OpenElement(
                  "div",
                  new HTML5.Attribute("class", "ff-input")
                )) {
                  using (html.OpenElement(
                    "div",
                    new HTML5.Attribute("class", "sf-field")
                  )) {
                    using (html.OpenElement("select")) {
                      html.AddAttribute("name", "search_in");
                      html.AddAttribute("id", "search_in");
                      html.AddAttribute("title", "Please choose the field you would like to search on.");
                      html.AddAttribute("class", "form-field-noresize");
                      // Enum.GetValues yields the values in order of their underlying numbers, so
                      // the options follow the enum, not the order of searchTypes; each option's
                      // value is the integer.
                      foreach (SearchType st in Enum.GetValues(typeof(SearchType))) {
                        if (searchTypes.Contains(st)) {
                          var str = SearchTypeToString(st);
                          html.AddElement(
                            "option",
                            str,
                            new HTML5.Attribute("label", str),
                            new HTML5.Attribute("value", ((int)st).ToString())
                          );
                        }
                      }
                    }
                  }
                  using (html.OpenElement(
                    "div",
                    new HTML5.Attribute("class", "sf-field")
                  )) {
                    using (html.OpenElement("select")) {
                      html.AddAttribute("name", "search_equality");
                      html.AddAttribute("id", "search_equality");
                      html.AddAttribute("title", "Please choose the type of search to perform.");
                      html.AddAttribute("class", "form-field-noresize");
                      // The submitted text is lower case ("contains", "equals"), while the label
                      // attribute carries the capitalised display text.
                      html.AddElement(
                        "option",
                        "contains",
                        new HTML5.Attribute("label", "Contains")
                      );
                      html.AddElement(
                        "option",
                        "equals",
                        new HTML5.Attribute("label", "Equals")
                      );
                    }
                  }
                  using (html.OpenElement(
                    "div",
                    new HTML5.Attribute("class", "sf-field")
                  )) {
                    // Five text inputs, search_value0 to search_value4, are always emitted. Each
                    // after the first is preceded by an " or " span that shares the class
                    // search_field{i} with its input, so the same selector matches both.
                    for (int i = 0; i < 5; i++) {
                      if (i > 0) {
                        html.AddElement(
                          "span",
                          " or ",
                          new HTML5.Attribute("class", "search_field" + i.ToString())
                        );
                      }
                      using (html.OpenElement("input")) {
                        html.AddAttribute("type", "text");
                        html.AddAttribute("name", "search_value" + i.ToString());
                        html.AddAttribute("id", "search_value" + i.ToString());
                        html.AddAttribute("value", string.Empty);
                        html.AddAttribute("size", "15");
                        html.AddAttribute("maxlength", "50");
                        html.AddAttribute("class", "form-field-noresize search_field search_field" + i.ToString());
                        html.AddAttribute("title", "Please enter what you would like to search for.");
                      }
                    }
                  }
                  // The Remove and Add buttons call removeSearch and addSearch, which the page's
                  // script uses to work with the numbered search fields.
                  using (html.OpenElement(
                    "div",
                    new HTML5.Attribute("class", "sf-field")
                  )) {
                    using (html.OpenElement(
                      "div",
                      new HTML5.Attribute("class", "ff-button")
                    )) {
                      html.AddElement(
                        "button",
                        "Remove",
                        new HTML5.Attribute("onclick", "removeSearch()"),
                        new HTML5.Attribute("id", "search_remove"),
                        new HTML5.Attribute("class", "button-long button-search")
                      );
                    }
                    using (html.OpenElement(
                      "div",
                      new HTML5.Attribute("class", "ff-button")
                    )) {
                      html.AddElement(
                        "button",
                        "Add",
                        new HTML5.Attribute("onclick", "addSearch()"),
                        new HTML5.Attribute("id", "search_add"),
                        new HTML5.Attribute("class", "button-long button-search")
                      );
                    }
                  }
                  using (html.OpenElement(
                    "div",
                    new HTML5.Attribute("id", "search-find")
                  )) {
                    html.AddElement(
                      "div",
                      new HTML5.Attribute("class", "loader-container")
                    );
                    using (html.OpenElement(
                      "div",
                      new HTML5.Attribute("class", "ff-button")
                    )) {
                      html.AddElement(
                        "button",
                        "Find",
                        new HTML5.Attribute("onclick", "search()"),
                        new HTML5.Attribute("id", "search_find"),
                        new HTML5.Attribute("class", "button-long button-search")
                      );
                    }
                    using (html.OpenElement(
                      "div",
                      new HTML5.Attribute("class", "loader-container")
                    )) {
                      html.AddElement(
                        "div",
                        new HTML5.Attribute("id", "loader-search"),
                        new HTML5.Attribute("class", "loader")
                      );
                    }
                  }
                }
              }

              // The no-matches message is emitted with the form under the id no-search-results,
              // for the page's script to use.
              using (html.OpenElement(
                "div",
                new HTML5.Attribute("id", "no-search-results"),
                new HTML5.Attribute("class", "information-message")
              )) {
                html.AddElement(
                  "p",
                  "Search returned no matches!"
                );
              }
            }
          }
        }

        // Tables render in insertion order, not menu order, and this loop does not check Suppress;
        // each table's own Render decides its output.
        foreach (var table in tables) {
          table.Render(html);
        }
      }
      protected override Nullable<DateTime> GetTimeExported() {
        // May be null; the base class receives the nullable value unchanged.
        return coordinator.timeExported;
      }
      protected override string GetLicenseeText() {
        return coordinator.database.LicenseeText;
      }

      /// <summary>
      /// Builds the inline script that the page's JavaScript calls to load tables and set up
      /// DataTables for each one.
      /// </summary>
      private string InternalScript(bool addWhiteSpace) {
        HTML5.JavascriptBuilder js = new HTML5.JavascriptBuilder(addWhiteSpace);

        // Emits either undefined or the number of seconds; for example, with AutoRefreshSeconds 30
        // it writes "var ajaxRefreshInterval = 30;".
        js.AddLine("var ajaxRefreshInterval = " + ((coordinator.ajax == null || coordinator.ajax.AutoRefreshSeconds == null) ? "undefined" : coordinator.ajax.AutoRefreshSeconds.Value.ToString()) + ";");

        // loadTableFromFile exists only in ajax mode: one if per table loads that table's
        // TableFilename into #table_temp and then runs the callback.
        if (coordinator.ajax != null) {
          js.AddLine("function loadTableFromFile(tableNumber, callBackFunction) {");
          foreach (var table in tables) {
            js.AddLine("  if (tableNumber == " + table.TableNumber.ToString() + ")");
            js.AddLine("    $(\"#table_temp\").load(\"" + table.TableFilename + "\", callBackFunction);");
          }
          js.AddLine("}");
        }

        // If no element with the id results-table{n} exists, initDataTable calls the callback at
        // once; otherwise the matching branch below sets up DataTables.
        js.AddLine("function initDataTable(tableNumber, callBackFunction) {");
        js.AddLine("  var table = $('#results-table' + tableNumber);");
        js.AddLine("  if (table.length == 0)");
        js.AddLine("    callBackFunction(tableNumber);");
        js.AddLine("  else {");
        // These are the cells of the last header row, which createdCell reads by column index.
        js.AddLine("    var colHeadersRow = $(table).find(\"thead tr:last th\");");
        // Each table adds its own if statement without an else. Table numbers are compared, so
        // only the branch for the requested table runs.
        foreach (var table in tables) {
          js.AddLine("  if (tableNumber == " + table.TableNumber.ToString() + ")");
          js.AddLine("    table.DataTable({");
          js.AddLine("      'paging' : false,");
          js.AddLine("      'orderMulti' : false,");
          js.AddLine("      'info' : false,");
          js.AddLine("      'autoWidth' : false,");
          js.AddLine("      'titleRow': false,");
          js.AddLine("      'language': {");
          js.AddLine("        'loadingRecords': '',");
          js.AddLine("        'emptyTable': '',");
          js.AddLine("        'zeroRecords': ''");
          js.AddLine("      },");
          js.AddLine("      'initComplete': function (settings, json) {");
          js.AddLine("        callBackFunction(tableNumber);");
          js.AddLine("      },");
          // Each row gets the id row_{dataIndex}; a click stores that index in sessionStorage
          // under the key from sessionStorageRowSelected and then calls showRowSelected.
          js.AddLine("      'createdRow': function (row, data, dataIndex) {");
          js.AddLine("        $(row).attr('id', 'row_' + dataIndex); ");
          js.AddLine("        $(row).on('click', function (event) {");
          js.AddLine("          sessionStorage.setItem(sessionStorageRowSelected(tableNumber), dataIndex);");
          js.AddLine("          showRowSelected(tableNumber);");
          js.AddLine("        });");
          js.AddLine("      },");
          js.AddLine("      'columnDefs': [{");
          js.AddLine("        'targets': '_all',");
          js.AddLine("        'type': 'string',");
          // Copies the space-separated classes from the header cell's data-column-classes
          // attribute onto every cell in that column; a header without the attribute adds nothing.
          js.AddLine("        'createdCell': function (td, cellData, rowData, row, col) {");
          js.AddLine("          var colClasses = colHeadersRow[col].attributes.getNamedItem(\"data-column-classes\");");
          js.AddLine("          if (colClasses != undefined) {");
          js.AddLine("            var colClassesSplit = colClasses.value.split(\" \");");
          js.AddLine("            for (var classPtr = 0; classPtr < colClassesSplit.length; classPtr++)");
          js.AddLine("              $(td).addClass(colClassesSplit[classPtr]);");
          js.AddLine("          }");
          js.AddLine("        }");
          js.AddLine("      }],");
          // Ordering is switched off for tables with no sorts, so their columns cannot be
          // reordered in the browser.
          if (!table.GotAnySorts) {
            js.AddLine("      'ordering' : false,");
          }
          // In ajax mode DataTables fetches AjaxFilename, and on error the callback still runs, so
          // the caller is told the table finished even when loading fails.
          if (coordinator.ajax != null) {
            js.AddLine("      'ajax': {");
            js.AddLine("        'url': '" + table.AjaxFilename + "',");
            js.AddLine("        'error': function (xhr, error, code) {");
            js.AddLine("          callBackFunction(tableNumber);");
            js.AddLine("        }");
            js.AddLine("      }");
          } else {
            js.AddLine("      'data': ");
            // The array is written straight into the builder's own writer, so it lands right after
            // "'data': " and before the closing "});".
            table.RenderJavascriptArray(js.GetTextWriter(), addWhiteSpace);
          }
          js.AddLine("    });");
        }
        js.AddLine("  }");
        js.AddLine("}");

        return js.ToString();
      }
    }
  }
}

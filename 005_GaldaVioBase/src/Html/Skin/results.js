/*
 * Standard script of the HTML results pages. It needs jQuery and DataTables (loaded before it)
 * and the page's own script, which defines ajaxRefreshInterval, initDataTable and, when tables
 * are loaded from separate files, loadTableFromFile.
 * Tables are chosen from the menu (or all shown), sorted by their hidden sort columns, searched
 * by the columns marked for each search type, and their detail column sets shown or hidden.
 */
var maxSearchFields = 5;
var searchFieldsShown = 1;
var refreshCountdown;

// Rows keep the order they were written in; sorting is done only through sortTable.
$.extend(true, $.fn.dataTable.defaults, { order: [] });

// Sort columns hold whole numbers (a place in the list) or nothing: numbers sort by value and
// empty cells come last.
$.fn.dataTable.ext.type.order['string-pre'] = function (data) {
  data = (data == null) ? '' : String(data);
  if (data === '') return '\uffff';
  if (/^\d+$/.test(data)) return ('0000000000' + data).slice(-10);
  return data.toLowerCase();
};

// Searches look at the text of a cell, not its markup.
$.fn.dataTable.ext.type.search['string'] = function (data) {
  return (data == null) ? '' : $('<div>').html(String(data)).text();
};

function tableNumbers() {
  var numbers = [];
  $('.results-block').each(function () {
    numbers.push(parseInt(this.id.substring('results-block'.length), 10));
  });
  return numbers;
}

function isTableReady(tableNumber) {
  return $.fn.dataTable.isDataTable('#results-table' + tableNumber);
}

function dataTable(tableNumber) {
  return $('#results-table' + tableNumber).DataTable();
}

function readyTables() {
  return $.grep(tableNumbers(), isTableReady);
}

function sessionStorageRowSelected(tableNumber) {
  return window.location.pathname + ':row-selected:' + tableNumber;
}

function showRowSelected(tableNumber) {
  var table = $('#results-table' + tableNumber);
  table.find('tbody tr').removeClass('selected');
  var row = sessionStorage.getItem(sessionStorageRowSelected(tableNumber));
  if (row != null) table.find('tbody tr#row_' + row).addClass('selected');
}

// Loads (when the table is in a separate file) and initialises a table once, then calls back.
function prepareTable(tableNumber, callBack) {
  if (isTableReady(tableNumber)) {
    callBack(tableNumber);
    return;
  }
  var initialise = function () {
    initDataTable(tableNumber, function (number) {
      if (isTableReady(number)) {
        showHideTableColumns(number);
        showRowSelected(number);
      }
      callBack(number);
    });
  };
  if (typeof loadTableFromFile === 'function' && $('#results-table' + tableNumber).length == 0) {
    $('#loader-table').show();
    loadTableFromFile(tableNumber, function () {
      $('#results-block-table' + tableNumber).append($('#table_temp').children());
      $('#loader-table').hide();
      initialise();
    });
  } else {
    initialise();
  }
}

// Shows the given tables only (one after the other, as each is ready).
function showTables(numbers) {
  $('.results-block').hide();
  $('#nothing-selected').toggle(numbers.length == 0);
  var next = function (i) {
    if (i < numbers.length) {
      prepareTable(numbers[i], function (number) {
        $('#results-block' + number).show();
        if (isTableReady(number)) dataTable(number).columns.adjust();
        next(i + 1);
      });
    }
  };
  next(0);
}

function clearSearch() {
  $('#no-search-results').hide();
  $.each(readyTables(), function (i, number) {
    dataTable(number).search('').columns().search('').draw();
  });
}

function changeTable(value) {
  clearSearch();
  showTables(value === '' || value == null ? [] : [parseInt(value, 10)]);
}

function showAllTables() {
  clearSearch();
  $('#table-menu').val('');
  showTables(tableNumbers());
}

function sortTable(tableNumber, sortNumber) {
  var table = dataTable(tableNumber);
  var column = table.column('.results-sort' + sortNumber).index();
  var order = table.order();
  var direction = (order.length > 0 && order[0][0] == column && order[0][1] == 'asc') ? 'desc' : 'asc';
  table.order([column, direction]).draw();
}

function showHideTableColumns(tableNumber) {
  var table = dataTable(tableNumber);
  $('.detail-selector').each(function () {
    var setNumber = this.id.substring('showdetail'.length);
    table.columns('.detail-set' + setNumber).visible(isDetailShown(this), false);
  });
  table.columns('[class*="results-sort"]').visible(false, false);
  table.columns.adjust().draw(false);
}

// A subset of details is shown only while its own box and its parent set's box are ticked.
function isDetailShown(checkbox) {
  if (!checkbox.checked) return false;
  var match = /detail-subset-of(\d+)/.exec(checkbox.className);
  return match == null || $('#showdetail' + match[1]).prop('checked');
}

function showHideDetail() {
  $('.detail-selector').each(function () {
    var match = /detail-subset-of(\d+)/.exec(this.className);
    $(this).prop('disabled', match != null && !$('#showdetail' + match[1]).prop('checked'));
  });
  $.each(readyTables(), function (i, number) {
    showHideTableColumns(number);
  });
}

function showSearchFields() {
  for (var i = 1; i < maxSearchFields; i++) {
    $('.search_field' + i).toggle(i < searchFieldsShown);
  }
  $('#search_add').prop('disabled', searchFieldsShown >= maxSearchFields);
  $('#search_remove').prop('disabled', searchFieldsShown <= 1);
}

function addSearch() {
  if (searchFieldsShown < maxSearchFields) searchFieldsShown++;
  showSearchFields();
}

function removeSearch() {
  if (searchFieldsShown > 1) {
    searchFieldsShown--;
    $('#search_value' + searchFieldsShown).val('');
  }
  showSearchFields();
}

function escapeRegex(text) {
  return text.replace(/[.*+?^${}()|[\]\\]/g, '\\$&');
}

// Finds the rows whose search column matches any of the values entered (containing them, or
// equal to one, ignoring case) in every table, and shows the tables that have any.
function search() {
  var values = [];
  for (var i = 0; i < searchFieldsShown; i++) {
    var value = $.trim($('#search_value' + i).val());
    if (value !== '') values.push(escapeRegex(value));
  }
  $('#table-menu').val('');
  clearSearch();
  if (values.length == 0) {
    showTables([]);
    return;
  }
  var equals = $('#search_equality').val() == 'equals';
  var pattern = (equals ? '^(' : '(') + values.join('|') + (equals ? ')$' : ')');
  var columnSelector = '.search-column' + $('#search_in').val();
  var numbers = tableNumbers();
  var found = [];
  $('#loader-search').show();
  var next = function (i) {
    if (i >= numbers.length) {
      $('#loader-search').hide();
      showTables(found);
      $('#nothing-selected').hide();
      $('#no-search-results').toggle(found.length == 0);
      return;
    }
    prepareTable(numbers[i], function (number) {
      if (isTableReady(number)) {
        var table = dataTable(number);
        var column = table.column(columnSelector);
        if (column.index() !== undefined) {
          column.search(pattern, true, false, true).draw();
          if (table.rows({ search: 'applied' }).count() > 0) found.push(number);
        }
      }
      next(i + 1);
    });
  };
  next(0);
}

function refreshTick() {
  refreshCountdown--;
  if (refreshCountdown <= 0) {
    refreshCountdown = ajaxRefreshInterval;
    $.each(readyTables(), function (i, number) {
      dataTable(number).ajax.reload(function () { showRowSelected(number); }, false);
    });
  }
  $('#refresh_time').text(refreshCountdown);
}

$(function () {
  $('.detail-selector').each(function () {
    this.checked = !$(this).hasClass('detail-selector-default-unchecked');
  });
  showHideDetail();
  showSearchFields();
  var match = /[?&]table=(\d+)/.exec(window.location.search);
  if (match != null && $('#results-block' + match[1]).length > 0) {
    $('#table-menu').val(match[1]);
    changeTable(match[1]);
  } else {
    showTables([]);
  }
  if (typeof ajaxRefreshInterval !== 'undefined') {
    refreshCountdown = ajaxRefreshInterval;
    setInterval(refreshTick, 1000);
  }
});

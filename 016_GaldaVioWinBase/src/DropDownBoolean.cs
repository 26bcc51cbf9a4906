/*
 * Drop-down list offering "Yes" and "No" for a Boolean value.
 */
using System;

namespace GaldaVio.WinBase
{
  public class DropDownBoolean : DropDownList<Boolean>
  {
    public DropDownBoolean(LayoutBase layoutBase)
      : base(layoutBase)
    {
      // The selection can be cleared, but the list has no blank option to pick.
      this.BlankMode = DropDownListBlankMode.ClearButNoBlankOption;
      this.Data = new DropDownList<Boolean>.DropDownListData[] {
        new DropDownListData("Yes", true),
        new DropDownListData("No", false)
      };
    }
  }
}

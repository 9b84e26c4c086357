/*
 * A form input for a TimeSpan or nullable TimeSpan field that renders a browser time picker.
 * InputBase turns the bound value into the input's string. On change, the binder writes the
 * browser's string back through CurrentValueAsString, which calls TryParseValueFromString and
 * passes the result or error into form validation. Any other TValue throws once a value is parsed.
 */
using System;
using System.Linq.Expressions;
using System.Threading;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace MelbeVio.Client.Components.Framework;

public class InputTime<TValue> : InputBase<TValue>
{
  private const string TimeFormat = @"hh\:mm";

  [Parameter]
  public string ParsingErrorMessage { get; set; } = "Unable to parse string to timespan";

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {

    builder.OpenElement(0, "input");
    builder.AddMultipleAttributes(1, AdditionalAttributes);
    builder.AddAttribute(2, "type", "time");
    builder.AddAttribute(3, "class", CssClass);
    builder.AddAttribute(4, "value", BindConverter.FormatValue(CurrentValueAsString));
    builder.AddAttribute(5,
      "onchange",
      EventCallback.Factory.CreateBinder<string>(this,
        newValue => CurrentValueAsString = newValue,
        CurrentValueAsString));
    builder.CloseElement();
  }

  protected override bool TryParseValueFromString(string value, out TValue result, out string validationErrorMessage)
  {
    // Unwrapping Nullable lets TimeSpan? fields take the TimeSpan path, and the boxed TimeSpan
    // cast back to TValue also works for TimeSpan?.
    var underlyingType = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);

    bool success;
    if (underlyingType == typeof(TimeSpan))
    {
      success = TryParseTimeSpan(value, out result);
    }
    else
    {
      throw new InvalidOperationException($"The type '{underlyingType}' is not a supported time type.");
    }

    if (success)
    {
      validationErrorMessage = null;
      return true;
    }
    else
    {
      // ParsingErrorMessage may hold {0} for the field name; the default text has no placeholder,
      // so it is shown unchanged.
      validationErrorMessage = string.Format(ParsingErrorMessage, FieldIdentifier.FieldName);
      return false;
    }
  }

  private static bool TryParseTimeSpan(string value, out TValue result)
  {
    if (TimeSpan.TryParse(value, Thread.CurrentThread.CurrentCulture, out TimeSpan resultTimeSpan))
    {
      result = (TValue)(object)resultTimeSpan;
      return true;
    }
    else
    {
      result = default;
      return false;
    }
  }
}

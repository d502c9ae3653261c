using System.Windows;

namespace ELRITOR.Helpers;
/// <summary>
/// Класс передачи объекта во вложенный шаблон
/// имре́ть объект фреймфорка, которому нужно указать контекст
/// </summary>
public class BindingProxy : Freezable
{
    /// <summary>
    /// A Freezable is required here so the proxy inherits the DataContext even from a resource,
    /// where a plain object would get none.
    /// </summary>
    protected override Freezable CreateInstanceCore()
    {
        return new BindingProxy();
    }
    public object Data
    {
        get { return GetValue(DataProperty); }
        set { SetValue(DataProperty, value); }
    }
    /// <summary>
    /// Null by default; Data holds the object that nested templates bind to through this proxy as a
    /// static resource.
    /// </summary>
    public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
}

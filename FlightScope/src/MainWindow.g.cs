#pragma warning disable 1591

namespace FlightScope
{
    public sealed partial class MainWindow : global::Microsoft.UI.Xaml.Window, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private partial class MainWindow_obj1_Bindings :
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            IMainWindow_Bindings
        {
            public void Connect(int connectionId, object target)
            {
                switch(connectionId)
                {
                    case 20:
                        {
                            this.obj20 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        }
                        break;
                    case 21:
                        {
                            this.obj21 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AutoSuggestBox>(target);
                        }
                        break;
                    case 23:
                        {
                            this.obj23 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.InfoBar>(target);
                        }
                        break;
                    case 27:
                        {
                            this.obj27 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 28:
                        {
                            this.obj28 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                        }
                        break;
                    case 34:
                        {
                            this.obj34 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                        }
                        break;
                    case 35:
                        {
                            this.obj35 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                        }
                        break;
                    case 37:
                        {
                            this.obj37 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                        }
                        break;
                    case 38:
                        {
                            this.obj38 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                        }
                        break;
                    case 40:
                        {
                            this.obj40 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.SelectorBarItem>(target);
                        }
                        break;
                    case 41:
                        {
                            this.obj41 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.SelectorBarItem>(target);
                        }
                        break;
                    case 42:
                        {
                            this.obj42 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 43:
                        {
                            this.obj43 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 44:
                        {
                            this.obj44 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 45:
                        {
                            this.obj45 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 46:
                        {
                            this.obj46 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 47:
                        {
                            this.obj47 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 48:
                        {
                            this.obj48 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target);
                        }
                        break;
                    case 49:
                        {
                            this.obj49 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        }
                        break;
                    case 50:
                        {
                            this.obj50 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 56:
                        {
                            this.obj56 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 57:
                        {
                            this.obj57 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 58:
                        {
                            this.obj58 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 59:
                        {
                            this.obj59 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 62:
                        {
                            this.obj62 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 63:
                        {
                            this.obj63 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 64:
                        {
                            this.obj64 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 65:
                        {
                            this.obj65 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                        }
                        break;
                    case 66:
                        {
                            this.obj66 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 67:
                        {
                            this.obj67 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                        }
                        break;
                    case 75:
                        {
                            this.obj75 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 78:
                        {
                            this.obj78 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        }
                        break;
                    case 79:
                        {
                            this.obj79 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        }
                        break;
                    case 81:
                        {
                            this.obj81 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 82:
                        {
                            this.obj82 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 83:
                        {
                            this.obj83 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 84:
                        {
                            this.obj84 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 85:
                        {
                            this.obj85 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 86:
                        {
                            this.obj86 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 87:
                        {
                            this.obj87 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 88:
                        {
                            this.obj88 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 89:
                        {
                            this.obj89 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 90:
                        {
                            this.obj90 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 91:
                        {
                            this.obj91 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 97:
                        {
                            this.obj97 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 98:
                        {
                            this.obj98 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 99:
                        {
                            this.obj99 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 100:
                        {
                            this.obj100 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 101:
                        {
                            this.obj101 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 102:
                        {
                            this.obj102 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 103:
                        {
                            this.obj103 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                        }
                        break;
                    case 104:
                        {
                            this.obj104 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 106:
                        {
                            this.obj106 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 110:
                        {
                            this.obj110 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 112:
                        {
                            this.obj112 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 113:
                        {
                            this.obj113 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                        }
                        break;
                    case 114:
                        {
                            this.obj114 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 115:
                        {
                            this.obj115 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 116:
                        {
                            this.obj116 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 117:
                        {
                            this.obj117 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 118:
                        {
                            this.obj118 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 121:
                        {
                            this.obj121 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 122:
                        {
                            this.obj122 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 123:
                        {
                            this.obj123 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 124:
                        {
                            this.obj124 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 138:
                        {
                            this.obj138 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 139:
                        {
                            this.obj139 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    default:
                        break;
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
                return returnValue;
            }
            public void Initialize()
            {
                if (!this.initialized)
                {
                    this.Update();
                }
            }
            public void Update()
            {
                this.Update_(this.dataRoot, NOT_PHASED);
                this.initialized = true;
            }
            public void StopTracking()
            {
                this.bindingsTracking.ReleaseAllListeners();
                this.initialized = false;
            }
            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }
            public bool SetDataRoot(object newDataRoot)
            {
                this.bindingsTracking.ReleaseAllListeners();
                if (newDataRoot != null)
                {
                    this.dataRoot = global::WinRT.CastExtensions.As<global::FlightScope.MainWindow>(newDataRoot);
                    return true;
                }
                return false;
            }
            public void Activated(object obj, global::Microsoft.UI.Xaml.WindowActivatedEventArgs data)
            {
                this.Initialize();
            }
            public void Loading(global::Microsoft.UI.Xaml.FrameworkElement src, object data)
            {
                this.Initialize();
            }
            private bool TryGet_ViewModel_Message(out string val)
            {
                global::FlightScope.Core.ViewModels.MainViewModel targetObject;
                if (this.TryGet_ViewModel(out targetObject))
                {
                    if(targetObject != null)
                    {
                        val = (string) targetObject.Message;
                        return true;
                    }
                }
                val = (string) default;
                return false;
            }
            private bool TryGet_ViewModel(out global::FlightScope.Core.ViewModels.MainViewModel val)
            {
                global::FlightScope.MainWindow targetObject;
                if (this.TryGet_(out targetObject))
                {
                    if(targetObject != null)
                    {
                        val = (global::FlightScope.Core.ViewModels.MainViewModel) targetObject.ViewModel;
                        return true;
                    }
                }
                val = default(global::FlightScope.Core.ViewModels.MainViewModel);
                return false;
            }
            private bool TryGet_(out global::FlightScope.MainWindow val)
            {
                val = (global::FlightScope.MainWindow) this.dataRoot;
                return true;
            }
            private bool TryGet_ViewModel_Airport_HasAirport(out bool val)
            {
                global::FlightScope.Core.ViewModels.AirportDetails targetObject;
                if (this.TryGet_ViewModel_Airport(out targetObject))
                {
                    if(targetObject != null)
                    {
                        val = (bool) targetObject.HasAirport;
                        return true;
                    }
                }
                val = (bool) default;
                return false;
            }
            private bool TryGet_ViewModel_Airport(out global::FlightScope.Core.ViewModels.AirportDetails val)
            {
                global::FlightScope.Core.ViewModels.MainViewModel targetObject;
                if (this.TryGet_ViewModel(out targetObject))
                {
                    if(targetObject != null)
                    {
                        val = (global::FlightScope.Core.ViewModels.AirportDetails) targetObject.Airport;
                        return true;
                    }
                }
                val = default(global::FlightScope.Core.ViewModels.AirportDetails);
                return false;
            }
            private bool TryGet_ViewModel_Airport_Features(out string val)
            {
                global::FlightScope.Core.ViewModels.AirportDetails targetObject;
                if (this.TryGet_ViewModel_Airport(out targetObject))
                {
                    if(targetObject != null)
                    {
                        val = (string) targetObject.Features;
                        return true;
                    }
                }
                val = (string) default;
                return false;
            }
            private bool TryGet_ViewModel_Airport_Atis(out string val)
            {
                global::FlightScope.Core.ViewModels.AirportDetails targetObject;
                if (this.TryGet_ViewModel_Airport(out targetObject))
                {
                    if(targetObject != null)
                    {
                        val = (string) targetObject.Atis;
                        return true;
                    }
                }
                val = (string) default;
                return false;
            }
            private bool TryGet_ViewModel_Airport_Note(out string val)
            {
                global::FlightScope.Core.ViewModels.AirportDetails targetObject;
                if (this.TryGet_ViewModel_Airport(out targetObject))
                {
                    if(targetObject != null)
                    {
                        val = (string) targetObject.Note;
                        return true;
                    }
                }
                val = (string) default;
                return false;
            }
            private bool TryGet_ViewModel_Airport_Iata(out string val)
            {
                global::FlightScope.Core.ViewModels.AirportDetails targetObject;
                if (this.TryGet_ViewModel_Airport(out targetObject))
                {
                    if(targetObject != null)
                    {
                        val = (string) targetObject.Iata;
                        return true;
                    }
                }
                val = (string) default;
                return false;
            }
            private bool TryGet_ViewModel_Details_HasSelection(out bool val)
            {
                global::FlightScope.Core.ViewModels.FlightDetails targetObject;
                if (this.TryGet_ViewModel_Details(out targetObject))
                {
                    if(targetObject != null)
                    {
                        val = (bool) targetObject.HasSelection;
                        return true;
                    }
                }
                val = (bool) default;
                return false;
            }
            private bool TryGet_ViewModel_Details(out global::FlightScope.Core.ViewModels.FlightDetails val)
            {
                global::FlightScope.Core.ViewModels.MainViewModel targetObject;
                if (this.TryGet_ViewModel(out targetObject))
                {
                    if(targetObject != null)
                    {
                        val = (global::FlightScope.Core.ViewModels.FlightDetails) targetObject.Details;
                        return true;
                    }
                }
                val = default(global::FlightScope.Core.ViewModels.FlightDetails);
                return false;
            }
            private bool TryGet_ViewModel_Details_RouteNote(out string val)
            {
                global::FlightScope.Core.ViewModels.FlightDetails targetObject;
                if (this.TryGet_ViewModel_Details(out targetObject))
                {
                    if(targetObject != null)
                    {
                        val = (string) targetObject.RouteNote;
                        return true;
                    }
                }
                val = (string) default;
                return false;
            }
            private bool TryGet_ViewModel_Details_ProgressNotice(out string val)
            {
                global::FlightScope.Core.ViewModels.FlightDetails targetObject;
                if (this.TryGet_ViewModel_Details(out targetObject))
                {
                    if(targetObject != null)
                    {
                        val = (string) targetObject.ProgressNotice;
                        return true;
                    }
                }
                val = (string) default;
                return false;
            }
            private bool TryGet_ViewModel_Details_Phase(out string val)
            {
                global::FlightScope.Core.ViewModels.FlightDetails targetObject;
                if (this.TryGet_ViewModel_Details(out targetObject))
                {
                    if(targetObject != null)
                    {
                        val = (string) targetObject.Phase;
                        return true;
                    }
                }
                val = (string) default;
                return false;
            }
            private void Invoke_FlightScope_MainWindow_M_HasText_118082916(int phase)
            {
                string __targetFieldOrProperty_0;
                if (!this.TryGet_ViewModel_Message( out __targetFieldOrProperty_0))
                {
                    return;
                }
                bool __result_0 = FlightScope.MainWindow.HasText(
                    (string) __targetFieldOrProperty_0
                    );
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    FlightScope.MainWindow.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(this.obj23, __result_0);
                }
            }
            private void Invoke_FlightScope_MainWindow_M_Not_226818474(int phase)
            {
                bool __targetFieldOrProperty_0;
                if (!this.TryGet_ViewModel_Airport_HasAirport( out __targetFieldOrProperty_0))
                {
                    return;
                }
                Microsoft.UI.Xaml.Visibility __result_0 = FlightScope.MainWindow.Not(
                    (bool) __targetFieldOrProperty_0
                    );
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    FlightScope.MainWindow.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj34, __result_0);
                }
            }
            private void Invoke_FlightScope_MainWindow_M_Vis_2037184190(int phase)
            {
                string __targetFieldOrProperty_0;
                if (!this.TryGet_ViewModel_Airport_Features( out __targetFieldOrProperty_0))
                {
                    return;
                }
                Microsoft.UI.Xaml.Visibility __result_0 = FlightScope.MainWindow.Vis(
                    (string) __targetFieldOrProperty_0
                    );
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    FlightScope.MainWindow.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj43, __result_0);
                }
            }
            private void Invoke_FlightScope_MainWindow_M_Vis_4235338660(int phase)
            {
                string __targetFieldOrProperty_0;
                if (!this.TryGet_ViewModel_Airport_Atis( out __targetFieldOrProperty_0))
                {
                    return;
                }
                Microsoft.UI.Xaml.Visibility __result_0 = FlightScope.MainWindow.Vis(
                    (string) __targetFieldOrProperty_0
                    );
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    FlightScope.MainWindow.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj49, __result_0);
                }
            }
            private void Invoke_FlightScope_MainWindow_M_Vis_1116725425(int phase)
            {
                string __targetFieldOrProperty_0;
                if (!this.TryGet_ViewModel_Airport_Note( out __targetFieldOrProperty_0))
                {
                    return;
                }
                Microsoft.UI.Xaml.Visibility __result_0 = FlightScope.MainWindow.Vis(
                    (string) __targetFieldOrProperty_0
                    );
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    FlightScope.MainWindow.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj57, __result_0);
                }
            }
            private void Invoke_FlightScope_MainWindow_M_Vis_1042819912(int phase)
            {
                string __targetFieldOrProperty_0;
                if (!this.TryGet_ViewModel_Airport_Iata( out __targetFieldOrProperty_0))
                {
                    return;
                }
                Microsoft.UI.Xaml.Visibility __result_0 = FlightScope.MainWindow.Vis(
                    (string) __targetFieldOrProperty_0
                    );
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    FlightScope.MainWindow.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj65, __result_0);
                }
            }
            private void Invoke_FlightScope_MainWindow_M_Not_4264555048(int phase)
            {
                bool __targetFieldOrProperty_0;
                if (!this.TryGet_ViewModel_Details_HasSelection( out __targetFieldOrProperty_0))
                {
                    return;
                }
                Microsoft.UI.Xaml.Visibility __result_0 = FlightScope.MainWindow.Not(
                    (bool) __targetFieldOrProperty_0
                    );
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    FlightScope.MainWindow.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj78, __result_0);
                }
            }
            private void Invoke_FlightScope_MainWindow_M_Vis_3635624553(int phase)
            {
                string __targetFieldOrProperty_0;
                if (!this.TryGet_ViewModel_Details_RouteNote( out __targetFieldOrProperty_0))
                {
                    return;
                }
                Microsoft.UI.Xaml.Visibility __result_0 = FlightScope.MainWindow.Vis(
                    (string) __targetFieldOrProperty_0
                    );
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    FlightScope.MainWindow.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj81, __result_0);
                }
            }
            private void Invoke_FlightScope_MainWindow_M_Vis_2402810267(int phase)
            {
                string __targetFieldOrProperty_0;
                if (!this.TryGet_ViewModel_Details_ProgressNotice( out __targetFieldOrProperty_0))
                {
                    return;
                }
                Microsoft.UI.Xaml.Visibility __result_0 = FlightScope.MainWindow.Vis(
                    (string) __targetFieldOrProperty_0
                    );
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    FlightScope.MainWindow.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj91, __result_0);
                }
            }
            private void Invoke_FlightScope_MainWindow_M_Vis_2013715223(int phase)
            {
                string __targetFieldOrProperty_0;
                if (!this.TryGet_ViewModel_Details_Phase( out __targetFieldOrProperty_0))
                {
                    return;
                }
                Microsoft.UI.Xaml.Visibility __result_0 = FlightScope.MainWindow.Vis(
                    (string) __targetFieldOrProperty_0
                    );
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    FlightScope.MainWindow.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj113, __result_0);
                }
            }
            private void CompleteUpdate(int phase)
            {
                global::System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate> functionBinding = this.PendingFunctionBindings;
                this.PendingFunctionBindings = new global::System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate>();
                foreach (InvokeFunctionDelegate func in functionBinding.Values)
                {
                    func(phase);
                }
            }
            private void Update_(global::FlightScope.MainWindow obj, int phase)
            {
                if ((global::Microsoft.UI.Xaml.Window) obj != null)
                {
                    if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_ViewModel(obj.ViewModel, phase);
                    }
                }
                this.Update_FlightScope_MainWindow_M_HasText_118082916(phase);
                this.Update_FlightScope_MainWindow_M_Not_226818474(phase);
                this.Update_FlightScope_MainWindow_M_Vis_2037184190(phase);
                this.Update_FlightScope_MainWindow_M_Vis_4235338660(phase);
                this.Update_FlightScope_MainWindow_M_Vis_1116725425(phase);
                this.Update_FlightScope_MainWindow_M_Vis_1042819912(phase);
                this.Update_FlightScope_MainWindow_M_Not_4264555048(phase);
                this.Update_FlightScope_MainWindow_M_Vis_3635624553(phase);
                this.Update_FlightScope_MainWindow_M_Vis_2402810267(phase);
                this.Update_FlightScope_MainWindow_M_Vis_2013715223(phase);
                this.CompleteUpdate(phase);
            }
            private void Update_ViewModel(global::FlightScope.Core.ViewModels.MainViewModel obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_ViewModel(obj);
                if (obj != null)
                {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    this.Update_ViewModel_Sessions(obj.Sessions, phase);
                    this.Update_ViewModel_Suggestions(obj.Suggestions, phase);
                }
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_ViewModel_Message(obj.Message, phase);
                        this.Update_ViewModel_AtcSummary(obj.AtcSummary, phase);
                    }
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    this.Update_ViewModel_AtcAirports(obj.AtcAirports, phase);
                }
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_ViewModel_Airport(obj.Airport, phase);
                        this.Update_ViewModel_WorldAirports(obj.WorldAirports, phase);
                        this.Update_ViewModel_WorldSummary(obj.WorldSummary, phase);
                        this.Update_ViewModel_Details(obj.Details, phase);
                        this.Update_ViewModel_FlightCountText(obj.FlightCountText, phase);
                        this.Update_ViewModel_StatusText(obj.StatusText, phase);
                        this.Update_ViewModel_UpdatedText(obj.UpdatedText, phase);
                    }
                }
            }
            private void Update_ViewModel_Sessions(global::System.Collections.ObjectModel.ObservableCollection<global::FlightScope.Core.Api.Session> obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    FlightScope.MainWindow.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj20, obj, null);
                }
            }
            private void Update_ViewModel_Suggestions(global::System.Collections.ObjectModel.ObservableCollection<global::FlightScope.Core.ViewModels.FlightSuggestion> obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    FlightScope.MainWindow.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj21, obj, null);
                }
            }
            private void Update_ViewModel_Message(global::System.String obj, int phase)
            {
                if (obj != null)
                {
                    this.Update_FlightScope_MainWindow_M_HasText_118082916(phase);
                }
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    FlightScope.MainWindow.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(this.obj23, obj, null);
                }
            }
            private void Update_FlightScope_MainWindow_M_HasText_118082916(int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    this.PendingFunctionBindings[ "FlightScope_MainWindow_M_HasText_118082916"] = Invoke_FlightScope_MainWindow_M_HasText_118082916;
                }
            }
            private void Update_ViewModel_AtcSummary(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    FlightScope.MainWindow.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj27, obj, null);
                }
            }
            private void Update_ViewModel_AtcAirports(global::System.Collections.ObjectModel.ObservableCollection<global::FlightScope.Core.ViewModels.AtcAirport> obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    FlightScope.MainWindow.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj28, obj, null);
                }
            }
            private void Update_ViewModel_Airport(global::FlightScope.Core.ViewModels.AirportDetails obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_ViewModel_Airport(obj);
                if (obj != null)
                {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    this.Update_ViewModel_Airport_HasAirport(obj.HasAirport, phase);
                }
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    this.Update_ViewModel_Airport_Inbound(obj.Inbound, phase);
                    this.Update_ViewModel_Airport_Outbound(obj.Outbound, phase);
                }
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_ViewModel_Airport_InboundHeader(obj.InboundHeader, phase);
                        this.Update_ViewModel_Airport_OutboundHeader(obj.OutboundHeader, phase);
                        this.Update_ViewModel_Airport_AtcSummary(obj.AtcSummary, phase);
                        this.Update_ViewModel_Airport_Features(obj.Features, phase);
                        this.Update_ViewModel_Airport_Coordinates(obj.Coordinates, phase);
                        this.Update_ViewModel_Airport_Timezone(obj.Timezone, phase);
                        this.Update_ViewModel_Airport_Frequencies(obj.Frequencies, phase);
                        this.Update_ViewModel_Airport_Elevation(obj.Elevation, phase);
                    }
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    this.Update_ViewModel_Airport_Atc(obj.Atc, phase);
                }
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_ViewModel_Airport_Atis(obj.Atis, phase);
                        this.Update_ViewModel_Airport_Note(obj.Note, phase);
                        this.Update_ViewModel_Airport_OutboundCount(obj.OutboundCount, phase);
                        this.Update_ViewModel_Airport_InboundCount(obj.InboundCount, phase);
                        this.Update_ViewModel_Airport_Name(obj.Name, phase);
                        this.Update_ViewModel_Airport_Location(obj.Location, phase);
                        this.Update_ViewModel_Airport_Icao(obj.Icao, phase);
                        this.Update_ViewModel_Airport_Iata(obj.Iata, phase);
                    }
                }
            }
            private void Update_ViewModel_Airport_HasAirport(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    this.Update_ViewModel_Airport_HasAirport_Cast_HasAirport_To_Visibility(obj ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed, phase);
                }
                this.Update_FlightScope_MainWindow_M_Not_226818474(phase);
            }
            private void Update_FlightScope_MainWindow_M_Not_226818474(int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    this.PendingFunctionBindings[ "FlightScope_MainWindow_M_Not_226818474"] = Invoke_FlightScope_MainWindow_M_Not_226818474;
                }
            }
            private void Update_ViewModel_Airport_HasAirport_Cast_HasAirport_To_Visibility(Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    FlightScope.MainWindow.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj35, obj);
                }
            }
            private void Update_ViewModel_Airport_Inbound(global::System.Collections.ObjectModel.ObservableCollection<global::FlightScope.Core.Airports.TrafficItem> obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    FlightScope.MainWindow.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj37, obj, null);
                }
            }
            private void Update_ViewModel_Airport_Outbound(global::System.Collections.ObjectModel.ObservableCollection<global::FlightScope.Core.Airports.TrafficItem> obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    FlightScope.MainWindow.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj38, obj, null);
                }
            }
            private void Update_ViewModel_Airport_InboundHeader(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    FlightScope.MainWindow.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_SelectorBarItem_Text(this.obj40, obj, null);
                }
            }
            private void Update_ViewModel_Airport_OutboundHeader(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    FlightScope.MainWindow.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_SelectorBarItem_Text(this.obj41, obj, null);
                }
            }
        }
    }
}

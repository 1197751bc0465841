namespace MultiCamCaptureEditor.Properties {
    /// <summary>
    ///   A rendszer erőforrásainak kikeresését végző erősen kötött erőforrásosztály és így tovább.
    ///   Módosításához futtassa az ResGen eszközt vagy a Visual Studio IDE
    ///   elemmel-hozzáadás-módosítás helyi menüpontját.
    /// </summary>
    // Ez az osztály a StronglyTypedResourceBuilder automatikus letrehozva
    // a ResGen vagy a Visual Studio osztálygeneráló integrálása a ResGen eszköz osztályából
    // - bármikor létrehozható újra.
    // Szerkesztéséhez az ResGen parancssor frissítéséhez adja hozzá a .resx-fájlt (ban)
    // az ResGen meghívásához adja meg a /str elemet, vagy frissittse az adott Visual Studio
    // a projektet.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Visszaadja az erősen kötött ResourceManager osztály által használt
        ///   gyorsítótárazott erőforrás-kezelőpéldányt.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MultiCamCaptureEditor.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Felülbírálja az aktuális szál CurrentUICulture tulajdonságát az összes
        ///   erőforrás-kezelési kereséshez erős kötéssel társított erőforrás-osztály segítségével.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
    }
}

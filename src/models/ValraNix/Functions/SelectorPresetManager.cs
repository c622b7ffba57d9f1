/*
 * Keeps one shared selector preset and one selector switching object in static fields and copies
 * settings between them. The first Sync loads the preset, and later Sync calls write the switching
 * state back into it and save it. Terminate saves once more and drops the preset.
 * RestoreSelectorPreset pushes the preset into the switching object and sets it up. The switching
 * object is created lazily, by the property or by the restore path.
 */
using System;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Functions
{    
    /// <summary>
    /// Provides the convenience function that manages the
    /// selector preset for an Ag4155C/Ag4156C instrument.
    /// </summary>
    public class SelectorPresetManager
    {
        private static Spa.Functions.SelectorPreset selectorPreset;
        private static Spa.Functions.SelectorSwitching selectorSwitching;
        
        /// <summary>
        /// Initializes the preset manager.
        /// </summary>
        public SelectorPresetManager()
        {
            // The fields are static, so constructing any instance discards the shared preset and
            // switching object for every caller.
            selectorPreset = null;
            selectorSwitching = null;          
        }
        
        public static Spa.Functions.SelectorSwitching SelectorSwitching
        {
            get
            {
                // Once created, the switching object stays until an instance constructor clears
                // it. Sync, Reset and Terminate act on it only if it already exists.
                if(selectorSwitching != null) return selectorSwitching;
                return selectorSwitching = CreateSelectorSwitching();
            }
        }
        
        public static void Terminate()
        {
            if(selectorPreset != null)
            {
                // If no switching object exists, this copy does nothing and the preset is saved as
                // it was recalled.
                UpdateSelectorPreset();
                selectorPreset.Save();
                
                // With the field cleared, the next Sync recalls the preset again instead of saving
                // over it.
                selectorPreset = null;
            }
            
            if(selectorSwitching != null)
            {
                selectorSwitching.Terminate();
            }
        }
        
        public static void Sync()
        {
            if(selectorPreset == null) selectorPreset = RecallSelectorPreset();
            else
            {
                UpdateSelectorPreset();
                selectorPreset.Save();
            }
            
            if(selectorSwitching != null) selectorSwitching.Sync();
        }
        
        public static void Reset()
        {
            // Drops the preset without saving, so changes not yet synced are lost and the next
            // Sync or restore recalls it fresh.
            selectorPreset = null;
                        
            if(selectorSwitching != null) selectorSwitching.Reset();
        }
        
        public static void RestoreSelectorPreset()
        {
            // An OfflineOperationException ends the restore without error, but fields that
            // PresetSelectors has already filled stay set.
            try
            {
                PresetSelectors();
            }
            catch(Spa.Primitives.ServiceInterface.OfflineOperationException)
            {
                
            }
        }
        
        private static Spa.Functions.SelectorPreset RecallSelectorPreset()
        {
            try
            {
                return (Spa.Functions.SelectorPreset)
                    Library.FunctionModule.CreateDefaultModuleInstance(typeof(Spa.Functions.SelectorPreset));
            }
            catch(Library.ServiceInterface.ModuleNotFoundException)
            {
                // When no default module instance is found, a new preset is used instead.
                return new Spa.Functions.SelectorPreset();
            }
        }
        
        private static void PresetSelectors()
        {
            if(selectorPreset == null) selectorPreset = RecallSelectorPreset();
            if(selectorSwitching == null) selectorSwitching = CreateSelectorSwitching();
            
            // The preset values are copied in before the error clear and SetUp, so SetUp applies
            // them.
            UpdateSelectorSwitching();
            
            Primitives.Setup.GlobalContext.Cuio.ClearError();
            selectorSwitching.SetUp();
        }
        
        private static void UpdateSelectorSwitching()
        {
            selectorSwitching.Enabled = selectorPreset.Enabled;
            
            for(int i = 0; i < selectorSwitching.Count; i++)
            {
                // Preset items are looked up by channel, and a channel with no item keeps its
                // current unit and switching option.
                Spa.Functions.SelectorPresetItem item =
                    selectorPreset[selectorSwitching[i].Channel];
                
                if(item == null) continue;
                
                try
                {
                    selectorSwitching[i].Unit =
                        Primitives.ServiceInterface.SmuDescriptor.Parse(item.Unit);
                }
                catch(ArgumentException)
                {
                    // A unit text that Parse rejects becomes a void descriptor, leaving that
                    // channel without an SMU.
                    selectorSwitching[i].Unit = 
                        new Generic.Primitives.ServiceInterface.VoidResourceDescriptor();    
                }
                
                // Any mode other than Smu or Aux leaves the channel's switching option as it was.
                switch(item.SwitchingMode)
                {
                    case Spa.Functions.SelectorPresetItem.SwitchingModes.Smu:
                        selectorSwitching[i].SelectorSwitching = 
                            Spa.Functions.SelectorSwitchingItem.SwitchingOption.SmuFixed;
                        break;
                    case Spa.Functions.SelectorPresetItem.SwitchingModes.Aux:
                        selectorSwitching[i].SelectorSwitching = 
                            Spa.Functions.SelectorSwitchingItem.SwitchingOption.AuxBased;
                        break;
                }
            }
        }
        
        private static void UpdateSelectorPreset()
        {
            if(selectorPreset == null || selectorSwitching == null) return;
            
            // A temporary preset is built from the switching state, and only its Enabled and
            // ItemsIO are copied, so the cached preset object stays the one that is saved.
            Spa.Functions.SelectorPreset preset =
                new Spa.Functions.SelectorPreset(selectorSwitching);
                
            selectorPreset.Enabled = preset.Enabled;
            selectorPreset.ItemsIO = preset.ItemsIO;
        }
        
        private static Spa.Functions.SelectorSwitching CreateSelectorSwitching()
        {
            return new Spa.Functions.SelectorSwitching(new Primitives.SelectorController(Primitives.Setup.GlobalContext)); 
        }
    }
}

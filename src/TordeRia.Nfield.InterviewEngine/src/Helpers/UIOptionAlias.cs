// The engine names the data map's UIOption from its Helpers namespace; one class serves both.
global using UIOption = Nfield.DataMap.EngineDataMap.UIOption;

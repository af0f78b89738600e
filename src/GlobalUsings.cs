// LocalizationHelper (AspenTech.AspenHysys.Infrastructure.Utilities, from the HYSYS host) is called unqualified by
// files that import only AspenTech.AspenHysys.Infrastructure or no HYSYS namespace at all, so the namespace is
// imported once here for every file.
global using AspenTech.AspenHysys.Infrastructure.Utilities;

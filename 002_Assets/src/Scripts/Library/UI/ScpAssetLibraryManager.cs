/*
 * Static registry that keeps at most one library per library type. GetLibraryOfType builds a
 * library the first time a type is requested. CreateNewLibraryOfType returns null for types it
 * does not handle, and stores nothing in that case. AddLibrary keys each library by its own
 * reported type and replaces any entry already there.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ScpAssetLibraryManager {
    
    private static Dictionary<EAssetLibraryType, ScpAssetLibrary> libraries = new();

    public static ScpAssetLibrary GetLibraryOfType(EAssetLibraryType libraryType) {
        if (!libraries.ContainsKey(libraryType)) {
            // A null result is never stored, so an unhandled type reaches CreateNewLibraryOfType
            // again on every request.
            return CreateNewLibraryOfType(libraryType);
        }

        return libraries[libraryType];
    }
    public static ScpAssetLibrary CreateNewLibraryOfType(EAssetLibraryType libraryAssetType) {
        ScpAssetLibrary assetLibrary = null;
        
        if (libraryAssetType == EAssetLibraryType.TEXTURE_ITEMS) assetLibrary = new ScpTextureItemsLibrary();
        else if (libraryAssetType == EAssetLibraryType.MAIN_LIBRARY) assetLibrary = new ScpMainLibrary();
        
        if (assetLibrary != null) AddLibrary(assetLibrary);
        
        return assetLibrary;
    }
    public static void AddLibrary(ScpAssetLibrary library) {
        // The key is read from the library itself, so a library's type must be set before it is
        // added; the texture items library sets it in its constructor.
        if (libraries.ContainsKey(library.GetLibraryType())) {
            libraries[library.GetLibraryType()] = library;
            return;
        }
        libraries.Add(library.GetLibraryType(), library);
    }

}

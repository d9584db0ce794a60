/*
 * Picks which font library, loaded from the "fonts" asset bundle by library name, supplies the
 * bitmap fonts for the current language, and maps fonts from the default Eu library to their
 * counterparts in another library. The constructor loads Eu as the reference set and stores itself
 * as the static instance. GetCurrentOverrideFont matches a font by name against the four default
 * slots and returns the same slot of CurrentLibrary. CurrentLibrary starts as None until it is
 * set, and asking for an override while it is None throws.
 */
using System;
using PRILEVIO.UI;
using UnityEngine;

public class FontsController {
    /// <summary>
    /// The last controller constructed replaces the static instance.
    /// </summary>
    public FontsController() {
		bundleLoader = new AssetBundleLoader<string, FontsLibrary>("fonts");
		DefaultLibrary = Getlibrary(DefaultLibraryType);
		instance = this;
    }

    public static FontsController Instance => instance;

	const FontsLibraryType DefaultLibraryType = FontsLibraryType.Eu;

	public FontsLibrary DefaultLibrary { get; private set; }

	public FontsLibraryType CurrentLibrary { get; set; }

    public enum FontsLibraryType {
        None,
        Eu,
        Asian,
    }

	/// <summary>
	/// Only zh maps to Asian; every other real code falls back to Eu, and the Count sentinel
	/// throws.
	/// </summary>
	public static FontsLibraryType GetLibraryByCode( LocalizationManager.LanguageCode code ) {
		switch( code ) {
			case LocalizationManager.LanguageCode.zh:
				return FontsLibraryType.Asian;
			case LocalizationManager.LanguageCode.Count:
				throw new Exception( "Invalid language code: " + code );
			default:
				return FontsLibraryType.Eu;
		}
	}

	/// <summary>
	/// Unloading is skipped for the library in use and for Eu, the bundle DefaultLibrary was loaded
	/// from; None throws.
	/// </summary>
	public void TryUnloadLibrary( FontsLibraryType fontLibrary ) {
		if( fontLibrary == FontsLibraryType.None ) {
			throw new Exception( "Trying to unload None font library" );
		}

		if( fontLibrary == CurrentLibrary ) {
			return;
		}

		if( fontLibrary == FontsLibraryType.Eu ) {
			return;
		}

		bundleLoader.UnloadBundle( fontLibrary.ToString(), true );
	}

    private FontsLibrary Getlibrary(FontsLibraryType library) {
		return bundleLoader.LoadBundle(library.ToString());
    }

	/// <summary>
	/// Fonts match by name, and a null or empty name matches only another null or empty name.
	/// </summary>
	bool IsEqualsFont( BMFont font1, BMFont font2 ) {
		if( font1 == null ) {
			return font2 == null;
		} else {
			if(string.IsNullOrEmpty(font1.name)) {
				return string.IsNullOrEmpty(font2.name);
			}
			return font1.name.Equals(font2.name);
		}
	}

	/// <summary>
	/// Example: a label using the default Impact30 gets the requested library's Impact30; a font
	/// outside the four default slots comes back unchanged.
	/// </summary>
	public BMFont GetOverrideFont( FontsLibraryType library, BMFont originalFont ) {
		var fontsLibrary = Getlibrary(library);

		if( IsEqualsFont(originalFont, DefaultLibrary.Arial10)) {
			return fontsLibrary.Arial10;
		}

		if( IsEqualsFont(originalFont, DefaultLibrary.Impact15)) {
			return fontsLibrary.Impact15;
		}

		if( IsEqualsFont(originalFont, DefaultLibrary.Impact30)) {
			return fontsLibrary.Impact30;
		}

		if( IsEqualsFont(originalFont, DefaultLibrary.PSK8)) {
			return fontsLibrary.PSK8;
		}

		return originalFont;
	}

	public BMFont GetCurrentOverrideFont(BMFont originalFont) {
		if( CurrentLibrary == FontsLibraryType.None ) {
			throw new Exception("FontsController: Failed to get current overrid font. It's None now.");
		}

		// Eu is the default set itself, so no lookup is needed.
		if( CurrentLibrary == FontsLibraryType.Eu ) {
			return originalFont;
		}

		return GetOverrideFont(CurrentLibrary, originalFont);
	}

    static FontsController instance;
    AssetBundleLoader<string, FontsLibrary> bundleLoader;
}

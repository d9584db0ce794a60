/*
 * ScriptableObject asset holding the four bitmap fonts one font library supplies, exposed
 * read-only.
 */
using UnityEngine;

public class FontsLibrary : ScriptableObject {
	[SerializeField] BMFont arial10;
	[SerializeField] BMFont impact15;
	[SerializeField] BMFont impact30;
	[SerializeField] BMFont psk8;

	public BMFont Arial10 => arial10;
	public BMFont Impact15 => impact15;
	public BMFont Impact30 => impact30;
	public BMFont PSK8 => psk8;
}

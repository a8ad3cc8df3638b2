/*
 * Serializable record pairing an id with its Apple and Google in-app purchase ids.
 */
using System;

[Serializable]
public class InappData {
    public string id;
	public string iapIdIOS; // Apple
	public string iapIdGP; // Google
}

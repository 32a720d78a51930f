/*
 * Finds the king's DarkMatterController at start. AddDarkMatterOnDeath spawns the absorb effect at
 * this position and credits a fixed dark matter amount plus a random pebble count.
 */
using System;
using MoreMountains.CorgiEngine;
using UnityEngine;
using Object = System.Object;

public class DarkMatterOnDeath : MonoBehaviour

{
    
   
    private DarkMatterController _darkMatterController;

    public int darkMatterToAdd;
    public int lowestPebblesToAdd;
    public int highestPebblesToAdd;

    public GameObject darkMatterAbsorb;

    private void Start()
    {
        _darkMatterController = KingVariables._theKing.GetComponentInChildren<DarkMatterController>();
       
    }

    public void AddDarkMatterOnDeath()
    {
        
        var newAbsorb = Instantiate(darkMatterAbsorb);
        newAbsorb.transform.position = transform.position;
        System.Random rnd = new System.Random();
        // Next excludes the upper bound: 2 and 5 give 2 to 4; equal bounds give that value.
        int pebbles = rnd.Next(lowestPebblesToAdd, highestPebblesToAdd);
        _darkMatterController.AddDarkMatter(darkMatterToAdd);
        _darkMatterController.AddDarkMatterPebble(pebbles);
        
    }
    
}

/*
 * Plain record of an identifier, a key and a description.
 */
using System;

namespace DrateRix.Models
{
    public class ElementoDesplegable
    {
        public String Id { get; set; }
        public String Key { get; set; }
        public String Description { get; set; }
    }
}

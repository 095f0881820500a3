/*
 * Copies an Item by reflection: it creates an instance of the source's runtime type and copies
 * each public property in turn. List properties get a fresh list. Field and Filter elements in
 * that list are cloned recursively through this same method, NameValueTuple elements are rebuilt
 * from their name and value, and other elements are cloned when they are ICloneable and shared
 * otherwise. Non-list properties are cloned when they are ICloneable and are otherwise copied by
 * value or by reference.
 */
using EmailParserFrontendApp.ApiClient.Model;
using EmailParserFrontendApp.ApiClient.Model.Fields;
using EmailParserFrontendApp.ApiClient.Model.Filters;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EmailParserFrontendApp.InternalServices
{
    public static class ObjectCloner
    {
        public static Item CloneItem(Item source_object)
        {
            // The source's runtime type must have a public parameterless constructor.
            Item dest_object = Activator.CreateInstance(source_object.GetType()) as Item;

            //both sets sorted by name, so the properties line up
            var dest_fields = new List<PropertyInfo>((dest_object.GetType()).GetProperties())
                              .OrderBy(a => a.Name).ToList();
            // Both lists come from the same runtime type, so after sorting by name, index i names
            // the same property on both sides.
            var source_fields = new List<PropertyInfo>((source_object.GetType()).GetProperties())
                               .OrderBy(a => a.Name).ToList();

            for (int i = 0; i < source_fields.Count; i++)
            {
                var src_field = source_fields[i];
                var tgt_field = dest_fields[i];

                var iclone_int = src_field.PropertyType.GetInterface("ICloneable", true);

                //if field is an generic IList
                if (src_field.PropertyType.GetInterface("IList", true) != null)
                {
                    var generic_collection = (IList)src_field.GetValue(source_object);
                    if (generic_collection == null)
                    {
                        // an unset list stays unset in the clone
                        continue;
                    }

                    // The new list is built from the property's declared type, so that type must
                    // be concrete with a parameterless constructor. For example, a property
                    // holding two Filters ends up with a new list of two recursively cloned
                    // Filters.
                    tgt_field.SetValue(dest_object, Activator.CreateInstance(src_field.PropertyType));
                    var new_collection     = (IList)tgt_field.GetValue(dest_object);

                    foreach (var stuff in generic_collection)
                    {
                        if (stuff is Field)
                            new_collection.Add(CloneItem(stuff as Field));
                        else if(stuff is Filter)      
                            new_collection.Add(CloneItem(stuff as Filter));
                        else if(stuff is NameValueTuple) //for default field
                        {
                            var clone = new NameValueTuple();
                            clone.name = (stuff as NameValueTuple).name;
                            clone.value = (stuff as NameValueTuple).value;

                            new_collection.Add(clone);
                        }
                        else //int or other base item (rules, etc)
                        { 
                            // The property-level lookup is replaced here by one on the element's
                            // own type.
                            iclone_int = stuff.GetType().GetInterface("ICloneable", true);
                            if (iclone_int != null)
                            {
                                // Elements that are not Field, Filter, NameValueTuple or
                                // ICloneable are added as they are, so reference-type elements are
                                // shared between source and clone.
                                var cloned_obj = (ICloneable)stuff;
                                new_collection.Add(cloned_obj.Clone());
                            }
                            else //not ICloneable - just add
                                new_collection.Add(stuff);
                        }
                    }
                }
                else if (iclone_int != null)
                {
                    // A null ICloneable property skips this block, and null is written to the
                    // clone below.
                    if( src_field.GetValue(source_object) != null ) //It's ICloneable but is actually null
                    {
                        var cloned_obj = (ICloneable)src_field.GetValue(source_object);
                        tgt_field.SetValue(dest_object, cloned_obj.Clone());
                        continue;
                    }

                    //just set to regular 
                    tgt_field.SetValue(dest_object, src_field.GetValue(source_object));
                }
                else //not IList and not ICloneable - but could be string, int, enum
                {
                    // Strings implement ICloneable, so they take the branch above. This branch
                    // copies value types such as ints and enums directly and shares any other
                    // reference.
                    tgt_field.SetValue(dest_object, src_field.GetValue(source_object));
                }
            }

            return dest_object;
        }
    }
}

namespace NAudio.Utils
{
    using System;

    /// <summary>
    /// Helper class allowing us to get the Description attribute values from an enumeration
    /// </summary>
    public static class FieldDescriptionHelper
    {
        /// <summary>
        /// Gets the "Description" attribute of the specified field
        /// </summary>
        /// <param name="t">the type we want to find the description of</param>
        /// <param name="guid">the guid for which we want an decription</param>
        /// <returns>The description, or the field name if none found</returns>
        public static string Describe(Type t, Guid guid)
        {
            foreach (var fieldInfo in t.GetFields(System.Reflection.BindingFlags.Public |
                                                  System.Reflection.BindingFlags.Static))
            {
                // Only public static Guid fields can match, and GetValue(null) works because they
                // are static.
                if ((fieldInfo.IsPublic) && 
                    (fieldInfo.IsStatic) && 
                    (fieldInfo.FieldType == typeof(Guid)) && 
                    ((Guid)fieldInfo.GetValue(null) == guid))
                {
                    object[] attributes = fieldInfo.GetCustomAttributes(false);
                    foreach (object attribute in attributes)
                    {
                        FieldDescriptionAttribute fda = attribute as FieldDescriptionAttribute;
                        if (fda != null)
                        {
                            // The first FieldDescriptionAttribute found is returned, and inherited
                            // attributes are not searched.
                            return fda.Description;
                        }
                    }

                    // A matching field without a description yields its field name.
                    return fieldInfo.Name;
                }
            }
            // No field holds this guid, so the guid's own string form is returned.
            return guid.ToString();
        }
    }
}

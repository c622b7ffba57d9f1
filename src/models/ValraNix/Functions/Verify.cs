/*
 * Null-checking helpers that return their argument unchanged, so a check can sit inline in an
 * expression such as a constructor initializer. Each overload calls Throw.ForNull and keeps the
 * argument's static type. The object overload catches every other type, but it hands the value
 * back as object.
 */
namespace Agilent.B1500.Instrumentation.Models.ValraNix.Functions
{
   using Agilent.B1500.DataModels;
   using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
   using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives;

   class Verify
   {
      public static DatumDescriptorSet NotNull(DatumDescriptorSet data)
      {
         Throw.ForNull(data);

         return data;
      }

      public static IResourceDescriptor NotNull(IResourceDescriptor descriptor)
      {
         Throw.ForNull(descriptor);

         return descriptor;
      }

      public static IDescriptor NotNull(IDescriptor descriptor)
      {
         Throw.ForNull(descriptor);

         return descriptor;
      }

      public static ISetupContext NotNull(ISetupContext context)
      {
         Throw.ForNull(context);

         return context;
      }

      public static object NotNull(object obj)
      {
         Throw.ForNull(obj);

         return obj;
      }

   }
}

/*
 * Holds the sign-in menus' Thai texts in one static Message, filled by an object initializer when
 * the class is first used. The menus read its fields, and the two templated texts carry
 * composite-format placeholders.
 */
namespace Pritaza.Auth.Selderio
{
/// <summary>
/// The menus' texts, one Message a language. RequestOTPCD takes {0} = seconds left; OTPSentDesc
/// takes {0} = email and {1} = request id.
/// </summary>
public static class Dialogue
{
    /// <summary>
    /// The password texts state the rule SignInServer.Confirm applies: 8 or more characters ("short
    /// password"), then an upper-case letter, a lower-case letter and a digit ("simple password").
    /// The code placeholder speaks of 4 characters, the length Ask draws. The field is public and
    /// not readonly, so another Message can be assigned in its place.
    /// </summary>
    public static Message MessageTh = new Message
    {
        EmailRequired = "กรุณากรอกอีเมลให้ถูกต้อง",
        PasswordRequired = "กรุณากรอกรหัสผ่าน",
        SimplePassword = "รหัสผ่านต้องยาว 8 ตัวขึ้นไป มีตัวพิมพ์ใหญ่ ตัวพิมพ์เล็ก และตัวเลข",
        ShortPassword = "รหัสผ่านต้องยาว 8 ตัวขึ้นไป",
        EmailExists = "อีเมลนี้มีบัญชีอยู่แล้ว",
        EmailNotExists = "ไม่พบบัญชีของอีเมลนี้",
        IncorrectEmailorPassword = "อีเมลหรือรหัสผ่านไม่ถูกต้อง",
        OTPRequired = "กรุณากรอกรหัสยืนยัน",
        IncorrectOTP = "รหัสยืนยันไม่ถูกต้อง",
        ExpiredOTP = "รหัสยืนยันหมดอายุแล้ว กรุณาขอรหัสใหม่",
        Tryagain = "ลองอีกครั้ง",
        RegistrationSuccess = "สมัครสมาชิกสำเร็จ",
        LoginSuccess = "เข้าสู่ระบบสำเร็จ",
        InternetProblem = "การเชื่อมต่ออินเทอร์เน็ตมีปัญหา",
        PasswordNotthesame = "รหัสผ่านทั้งสองช่องไม่ตรงกัน",
        ResetSuccess = "ตั้งรหัสผ่านใหม่สำเร็จ",
        GotoLoginDesc = "เข้าสู่ระบบด้วยบัญชีของคุณได้เลย",
        RequestOTP = "ขอรหัส",
        RequestOTPAgain = "ขอรหัสอีกครั้ง",
        RequestOTPCD = "ขอใหม่ได้ใน {0} วินาที",
        OTPSentDesc = "ส่งรหัสยืนยันไปที่ {0} แล้ว (คำขอ {1})",
        SignInWithSelderio = "เข้าสู่ระบบ",
        SignUpWithSelderio = "สมัครสมาชิก",
        EmailPlaceHolder = "อีเมล",
        OTPPlaceHolder = "รหัสยืนยัน 4 ตัว",
        PasswordPlaceHolder = "รหัสผ่าน",
        LoginButtonText = "เข้าสู่ระบบ",
        LoginWithPWText = "เข้าสู่ระบบด้วยรหัสผ่าน",
        RegisterText = "สมัครสมาชิก",
        LoginWithOtpText = "เข้าสู่ระบบด้วยรหัสทางอีเมล",
        ResetText = "ตั้งรหัสผ่านใหม่",
        CancelText = "ยกเลิก",
        ConfirmPWPlaceHolder = "ยืนยันรหัสผ่าน",
        ConfirmRegisterText = "ยืนยันการสมัคร",
        ConfirmResetText = "ยืนยันรหัสผ่านใหม่",
        GotoLoginText = "ไปที่หน้าเข้าสู่ระบบ",
        CannotConnect = "เชื่อมต่อไม่ได้",
        ConnectWarning = "กรุณาตรวจสอบอินเทอร์เน็ตแล้วลองใหม่",
        ForgetPassword = "ลืมรหัสผ่าน",
    };
}
}

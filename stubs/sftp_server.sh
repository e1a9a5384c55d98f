#!/usr/bin/env bash
# Stand-in of the SFTP server that DCUpdater uploads the logs to: OpenSSH's sshd (Debian openssh-server)
# on 127.0.0.1:PORT with its own config and host key in DIR, password login, SFTP only. Run as root:
#   sftp_server.sh PORT DIR
# The login it serves, dcupload / secret, is made by .ci/run.
set -euo pipefail
port=$1 dir=$2
mkdir -p "$dir" /run/sshd
[ -f "$dir/host_key" ] || ssh-keygen -q -t ed25519 -N '' -f "$dir/host_key"
cat > "$dir/sshd_config" <<EOF
ListenAddress 127.0.0.1
Port $port
HostKey $dir/host_key
PidFile $dir/sshd.pid
UsePAM no
PasswordAuthentication yes
KbdInteractiveAuthentication no
Subsystem sftp internal-sftp
ForceCommand internal-sftp
EOF
exec /usr/sbin/sshd -D -e -f "$dir/sshd_config"
